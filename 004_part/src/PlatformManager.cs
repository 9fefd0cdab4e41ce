/*
 * currentPlatform is static and indexes platformSprites, the per-platform button pictures. Start
 * runs after every Awake and sets keyboardOnly for a PC where Rewired reports no joystick for
 * player 0. It then copies that platform's challenge sprites into masterSprites. configured turns
 * true only after that copy.
 */
using System.IO;
using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    public enum Platform
    {
        PC,
        PS4,
        XboxOne
    }

    public enum GenericButtonType
    {
        nullButton,
        LS,
        LSClick,
        RS,
        RSClick,
        RSHorizontal,
        L1,
        R1,
        R2,
        Left,
        Cross,
        Circle
    }

    // the button pictures of one platform's pad
    [System.Serializable]
    public class ButtonSprites
    {
        public Sprite[] buttons;    // by GenericButtonType
        public Sprite[] challenges; // by ConflictManager.ChallengeButtons
    }

    public static PlatformManager Instance;
    public static Platform currentPlatform = Platform.PC;

    public ButtonSprites[] platformSprites; // by Platform
    public Sprite[] masterSprites;
    public bool configured;
    public bool keyboardOnly;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        keyboardOnly = currentPlatform == Platform.PC && Rewired.ReInput.players.GetPlayer(0).controllers.joystickCount == 0;
        masterSprites = platformSprites[(int)currentPlatform].challenges;
        configured = true;
    }

    public Sprite GetPlatformSpecificButton(GenericButtonType buttonType)
    {
        // nullButton is value 0 and has no picture. Every other value indexes buttons directly, so
        // each platform's array follows the enum order with slot 0 unused; for example, L1 reads
        // buttons[6].
        if (buttonType == GenericButtonType.nullButton)
        {
            return null;
        }
        return platformSprites[(int)currentPlatform].buttons[(int)buttonType];
    }

    // the folder the save files go in
    public string GetPlatformSpecificSaveLocation()
    {
        // CreateDirectory does nothing when the folder already exists, so every call returns a
        // folder that is there.
        string folder = Application.persistentDataPath;
        Directory.CreateDirectory(folder);
        return folder;
    }
}
