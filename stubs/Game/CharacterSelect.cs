// Stand-in for the game's character select screens: the local one with its four boxes and their
// JOIN buttons, and the online one with its FIND PLAYERS button and colours. Starting a match and
// going back to the previous choices only switch the menus off and on.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum CharSelectMenu
{
    IN_SLOT,
}

public class CharacterSelectBox : MonoBehaviour
{
    public CharSelectMenu menuState;
    public GameObject joinColor;
}

public class CharSelectClickToJoin : MonoBehaviour
{
    public Image fillImage;
    public Image borderImage;
    public TextMeshProUGUI textComponent;
    public Color baseColor;
    public Color hoverColor;
    public Color borderBaseColor;
    public Color borderHoverColor;
    public Color textBaseColor;
    public Color textHoverColor;
}

public class CharacterSelectHandler : MonoBehaviour
{
    public static bool startButtonAvailable;
    public static bool allReadyForMoreThanOneFrame;
    public CharacterSelectBox[] characterSelectBoxes;
    public Color orange;
    public PlayerColors playerColors;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryStartGame_inner()
    {
        if(startButtonAvailable && allReadyForMoreThanOneFrame) GameSession.inMenus = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadPreviousChoices()
    {
        GameSession.inMenus = true;
    }
}

public class CharacterSelectHandler_online : MonoBehaviour
{
    private static CharacterSelectHandler_online selfRef;
    public Image findPlayersBorder;
    public TextMeshProUGUI findPlayersText;
    public Color orange;
    public Color darkBlue;
    public Color blue;
    public Color disabledOrange;
    public Color disabledDarkBlue;
    public Color disabledBlue;
    public Color disabledWhite;
    public PlayerColors playerColors;

    private void Awake()
    {
        selfRef = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ForceStartGame(PlayerColors pcs)
    {
        GameSession.inMenus = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadPreviousChoices()
    {
        GameSession.inMenus = true;
    }
}
