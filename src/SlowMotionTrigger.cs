using UnityEngine;
using DG.Tweening;

/// <summary>
/// Tweens the time scale to timeScale when the character enters and back to 1 when it leaves, over
/// timeToFullFade. SetUpdate(true) runs the tween on unscaled time, so slowing time does not
/// stretch the tween's own length.
/// </summary>
public class SlowMotionTrigger : MonoBehaviour {

	public float timeToFullFade = 0.3f;
	public float timeScale = 0.2f;

	void OnTriggerEnter2D(Collider2D col)
	{
	    if(col.gameObject.tag.Equals("Character"))
		{
            DOTween.To(() => Time.timeScale, x => TimeUtil.SetTimeScaleAndChangeFixedTimeStep(x), timeScale, timeToFullFade).SetEase(Ease.OutQuad).SetUpdate(true);
        }
	}

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            DOTween.To(() => Time.timeScale, x => TimeUtil.SetTimeScaleAndChangeFixedTimeStep(x), 1, timeToFullFade).SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }
}
