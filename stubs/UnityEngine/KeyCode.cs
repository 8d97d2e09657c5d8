// Stand-in for Unity's KeyCode (no registry serves UnityEngine): the joystick button codes the game reads, with Unity's numeric values.
namespace UnityEngine
{
    public enum KeyCode
    {
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }
}
