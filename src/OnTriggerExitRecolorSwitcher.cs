using UnityEngine;

/// <summary>
/// Any collider entering this trigger turns on onTriggerExitRecolor on the linked RecolorArea.
/// </summary>
public class OnTriggerExitRecolorSwitcher : MonoBehaviour
{

    public RecolorArea recolorArea;

    void OnTriggerEnter2D(Collider2D col)
    {
        recolorArea.onTriggerExitRecolor = true;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
