namespace UWDataImport.UWData;

/// <summary>
/// Easy Movement's mechanics: step and turn commands, their distances and yaw handling, and
/// the keys the mode rebinds.
/// </summary>
public static class UWEasyMovement
{
    /// <summary>Command: turn one eighth left.</summary>
    public const int CommandTurnLeft = -1;
    /// <summary>Command: turn one eighth right, opposite of <see cref="CommandTurnLeft"/>.</summary>
    public const int CommandTurnRight = 1;
    /// <summary>Command: step forward.</summary>
    public const int CommandStepForward = 0;
    /// <summary>Command: run forward; the only command a drop (<see cref="AllowsDrop"/>) passes.</summary>
    public const int CommandRunForward = 2;
    /// <summary>Command: step back.</summary>
    public const int CommandStepBack = -2;

    /// <summary>A full facing circle in yaw units.</summary>
    public const int Circle = 65536;
    /// <summary>One facing eighth: <see cref="Circle"/> / 8.</summary>
    public const int EighthStep = 8192;
    /// <summary>Position units per tile.</summary>
    public const int UnitsPerTile = 256;
    /// <summary>Forward step distance.</summary>
    public const int ForwardDistance = 128;
    /// <summary>Back-step distance; applied with the yaw turned 180°
    /// (<see cref="GetStepYaw"/>).</summary>
    public const int BackwardDistance = UnitsPerTile / 4;

    /// <summary>Game-clock advance per step.</summary>
    public const int ClockAdvance = 64;

    public const int FloatingAbilities = 20;

    /// <summary>Drop allowance in ZPos for <see cref="CommandRunForward"/>.</summary>
    public const int DropAllowanceZPos = 8;

    /// <summary>Key repeat interval: default, bounds and step, in seconds.</summary>
    public const float DefaultRepeatSeconds = 0.25f;
    /// <summary>
    /// The bounds and step give 41 settings from 0.1 to 0.5, and the default 0.25 sits on that
    /// grid.
    /// </summary>
    public const float MinRepeatSeconds = 0.1f;
    public const float MaxRepeatSeconds = 0.5f;
    public const float RepeatStepSeconds = 0.01f;

    /// <summary>Input action name owning the movement keys.</summary>
    public const string OwnKeyAction = "EasyWalkForward";

    /// <summary>Whether a command may drop a storey (<see cref="CommandRunForward"/> only).</summary>
    public static bool AllowsDrop(int piCommand) { return piCommand == CommandRunForward; }

    /// <summary>Command is one of the two turns.</summary>
    public static bool IsTurn(int piCommand) { return piCommand == CommandTurnLeft || piCommand == CommandTurnRight; }

    /// <summary>Command is the backward step.</summary>
    public static bool IsBackward(int piCommand) { return piCommand == CommandStepBack; }

    /// <summary>Step distance for a command (<see cref="ForwardDistance"/>/<see cref="BackwardDistance"/>);
    /// a turn returns 0.</summary>
    public static int GetStepDistance(int piCommand)
    {
        // A back step covers a quarter tile (64 units), and forward or run covers half a tile
        // (128). Turns and any unknown command give 0.
        return piCommand == CommandStepBack ? BackwardDistance
            : piCommand == CommandStepForward || piCommand == CommandRunForward ? ForwardDistance : 0;
    }

    /// <summary>Yaw after one turn: on a facing line, one <see cref="EighthStep"/> the chosen
    /// direction; off one, onto the neighbouring line that way.</summary>
    public static int Turn(int piYaw, int piCommand)
    {
        // Masking keeps the yaw on one 16-bit circle, so negative or overflowed yaw wraps: -8192
        // becomes 57344.
        piYaw &= 0xFFFF;
        // Any of the low 13 bits set means the yaw lies between two facing lines.
        if ((piYaw & 0x1FFF) != 0)
        {
            // Off a facing line: a left turn drops to the line below, a right turn rises to the
            // line above.
            int aiSnapped = piYaw & 0xE000 & 0xFFFF;
            // Any positive command counts as right. Yaw 10000 snaps to 8192, so right gives 16384
            // and left gives 8192. Near the top, 60000 turned right wraps to 0.
            return (piCommand > 0 ? aiSnapped + EighthStep : aiSnapped) & 0xFFFF;
        }
        // The command value multiplies the eighth, so only the two turns belong here: yaw 0 turned
        // left gives 57344.
        return (piYaw + piCommand * EighthStep) & 0xFFFF;
    }

    /// <summary>Yaw the step travels along: pass-through for forward steps; backward steps travel
    /// at yaw+180°.</summary>
    public static int GetStepYaw(int piYaw, int piCommand)
    {
        // 32768 is half the circle: yaw 40000 stepping back travels at 7232 after wrapping.
        if (IsBackward(piCommand)) piYaw += 32768;
        return piYaw & 0xFFFF;
    }

    /// <summary>
    /// One independently remappable key: its action name, the action+binding it reads when Easy
    /// Movement is off, and the corresponding action+binding when it's on.
    /// </summary>
    public sealed class FollowedKey
    {
        /// <summary>The Easy Movement action name.</summary>
        public string EasyAction;

        /// <summary>The bound action when Easy Movement is off.</summary>
        public string ClassicAction;

        /// <summary>The binding index within <see cref="ClassicAction"/>.</summary>
        public int ClassicBinding;

        /// <summary>The bound action when Easy Movement is on.</summary>
        public string ModernAction;

        /// <summary>The binding index within <see cref="ModernAction"/>.</summary>
        public int ModernBinding;
    }

    /// <summary>
    /// Every key Easy Movement rebinds or restores.
    /// </summary>
    public static readonly FollowedKey[] FollowedKeys = new[]
    {
        new FollowedKey { EasyAction = "EasyForward", ClassicAction = "Move", ClassicBinding = 1, ModernAction = "Move", ModernBinding = 1 },
        new FollowedKey { EasyAction = "EasyBack", ClassicAction = "Move", ClassicBinding = 2, ModernAction = "Move", ModernBinding = 2 },
        new FollowedKey { EasyAction = "EasyTurnLeft", ClassicAction = "Turn", ClassicBinding = 1, ModernAction = "Move", ModernBinding = 3 },
        new FollowedKey { EasyAction = "EasyTurnRight", ClassicAction = "Turn", ClassicBinding = 2, ModernAction = "Move", ModernBinding = 4 },
    };

}
