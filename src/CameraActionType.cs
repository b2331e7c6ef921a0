/// <summary>
/// Serializable camera settings: pixel position defaults to 512, zoom and duration to 1.
/// </summary>
[System.Serializable]
public class CameraActionType
{
    public int camera_id;
    public bool cameraMovement;
    public float cameraAngle;
    public int pixelPositionX = 512;
    public int pixelPositionY = 512;
    public float zoomRate = 1.0f;
    public float animationDuration = 1.0f;
}
