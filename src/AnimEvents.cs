/*
 * Drives a tap-through tutorial panel whose steps are sequenced by the Animator on this same
 * GameObject. Taps anywhere on the object fire the NextState trigger and Escape fires ExitState,
 * so the animator controller decides which step comes next. PreparePart fills the texts and
 * picture for a step while the second animator is paused, PlayPart restarts that animator on the
 * step, and Cleanup tears the panel down.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AnimEvents : MonoBehaviour, IPointerClickHandler
{
    private Animator masterAnim;
    public Animator panelDownAnim;

    public Sprite[] spriteArray;
    public Text[] uiText;
    public Image img;
    public Text hintText;

    /// <summary>
    /// Parameter hashes are computed once in Awake so each SetTrigger and SetInteger call avoids
    /// hashing the name again.
    /// </summary>
    private int partHash;
    private int nextStateHash;
    private int exitStateHash;

    void Awake()
    {
        masterAnim = GetComponent<Animator>();

        partHash = Animator.StringToHash("Part");
        nextStateHash = Animator.StringToHash("NextState");
        exitStateHash = Animator.StringToHash("ExitState");

        // Awake runs before any step is shown, so the hint is localized from the start.
        hintText.text = MetadataDB.LANG.TAP_ANYWHERE;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            masterAnim.SetTrigger(exitStateHash);
        }
    }

    private void PreparePart(int part)
    {

        // The second animator stays frozen while the content changes, until PlayPart enables it
        // again.
        panelDownAnim.enabled = false;

        // Part 1 sets both text fields; parts 2 to 4 replace only the second one, using TUTORIAL_1
        // at the same index as the part number.
        if (part == 1)
        {
            uiText[0].text = MetadataDB.LANG.TUTORIAL_1[0];
            uiText[1].text = MetadataDB.LANG.TUTORIAL_1[1];
        }
        else if (part == 2)
        {
            uiText[1].text = MetadataDB.LANG.TUTORIAL_1[2];
        }
        else if (part == 3)
        {
            uiText[1].text = MetadataDB.LANG.TUTORIAL_1[3];
        }
        else if (part == 4)
        {
            uiText[1].text = MetadataDB.LANG.TUTORIAL_1[4];
        }

        // Parts count from 1 and the array from 0, so part 3 shows spriteArray[2].
        img.sprite = spriteArray[part - 1];
    }

    private void PlayPart(int part)
    {
        panelDownAnim.enabled = true;
        panelDownAnim.SetInteger(partHash, part);
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData pointerEventData)
    {
        masterAnim.SetTrigger(nextStateHash);
    }

    private void Cleanup()
    {
        // Calls the ad controller, then clears the global input lock before the panel is
        // destroyed.
        MetadataDB.GenericAdController(true, false);
        InputSupervisor_v2.globalLock = false;
        Destroy(gameObject);
    }
}
