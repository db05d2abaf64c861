/*
 * Keeps at most one GameObject of a set active, switching by activating the new section before
 * deactivating the previous one.
 */
using UnityEngine;

public class SectionSwitcher : MonoBehaviour
{
    private GameObject activeSection;
    public GameObject[] sections;

    public void ActivateSection(GameObject section)
    {
        if (section.Equals(activeSection)) return;
        section.SetActive(true);
        if (activeSection)
            activeSection.SetActive(false);
        activeSection = section;
    }

    private void Start()
    {
        // The first section already active is kept and any other active ones are deactivated. If
        // none is active, element 0 is activated, and an empty array throws.
        var active = false;
        for (var i = 0; i < sections.Length; i++)
        {
            if (sections[i].activeSelf)
            {
                active = true;
                if (!activeSection)
                    activeSection = sections[i];
                else
                    sections[i].SetActive(false);
            }
        }
        if (!active)
        {
            activeSection = sections[0];
            sections[0].SetActive(true);
        }
    }
}
