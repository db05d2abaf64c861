/*
 * Keeps the listed colliders off while the character is outside this trigger: Start disables them
 * and ignores their contact with ignoreCollider, entry re-enables them and their contact with the
 * character, and exit reverses that.
 */
using UnityEngine;
using DG.Tweening;
public class ColliderEnableSwitcher : MonoBehaviour {
    
	public Collider2D[] colliders;
	public Collider2D ignoreCollider;
    void Start () {
		foreach(var collider in colliders)
		{
			Physics2D.IgnoreCollision(collider, ignoreCollider);
			collider.enabled = false;
		}
	}

	private void OnTriggerEnter2D(Collider2D col) {
		if(col.gameObject.CompareTag("Character"))
		{
			foreach(var collider in colliders)
			{
				Physics2D.IgnoreCollision(collider, col, false);
				collider.enabled = true;
			}
		}
	}

	private void OnTriggerExit2D(Collider2D col)
	{
		if (col.gameObject.CompareTag("Character"))
		{

			foreach (var collider in colliders)
			{
				collider.enabled = false;
				Physics2D.IgnoreCollision(collider, col, true);
			}
		}
	}
}
