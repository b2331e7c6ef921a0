/*
 * Each time the object is enabled, it jumps to its starting local position plus offset and tweens
 * back to that position.
 */
using UnityEngine;
using DG.Tweening;

public class OnEnableMovementAnimation : MonoBehaviour
{
    [Range(0f,1f)]public float animationStartDelay;
    [Range(0.1f,1f)]public float animationDuration = 0.4f;
    public Ease AnimationEase=Ease.OutExpo;
    public Vector3 offset = new Vector3();
    private Vector3 originalPosition;
    void Awake()
    {
        // Captured once, before the first OnEnable, so every later enable returns to the same spot
        // even if a tween was cut short.
        originalPosition=transform.localPosition;
    }
    void OnEnable()
    {
        ShowAnimation();
    }

    public void ShowAnimation()
    {
        transform.localPosition=originalPosition+offset;
        transform.DOLocalMove(originalPosition,animationDuration,false).SetEase(AnimationEase).SetDelay(animationStartDelay);
    }
}
