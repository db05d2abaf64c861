/*
 * Forces the character into NO_SWAP every frame until it enters this trigger, then removes this
 * component.
 */
using UnityEngine;

public class EnableSwap : MonoBehaviour
{
    public Character character;
	void Update () {
        character.CharacterState = Character.State.NO_SWAP;
    }
    private void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag == "Character")
        {
            Destroy(gameObject.GetComponent<EnableSwap>());
        }
    }
}
