/*
 * Each time the object is enabled, its scale snaps to zero and tweens to one, using the configured
 * delay, duration and ease.
 */
using UnityEngine;
using DG.Tweening;

public class OnEnableAnimation : MonoBehaviour
{
    [SerializeField][Range(0f,1f)]public float animationStartDelay;
    [SerializeField][Range(0.1f,1f)]public float animationDuration = 0.4f;
    [SerializeField]public Ease AnimationEase=Ease.OutExpo;

    void OnEnable()
    {
        ShowAnimation();
    }

    public void ShowAnimation()
    {
        // The tween always ends at Vector3.one, whatever the scale was before.
        transform.localScale=Vector3.zero;
        transform.DOScale(Vector3.one,animationDuration).SetEase(AnimationEase).SetDelay(animationStartDelay);
    }
}
