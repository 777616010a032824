// Stand-in for the engine's virtual inputs and the game's Input bindings, fed by the host's steps.
using System.Collections.Generic;

namespace Monocle
{
    public class VirtualButton
    {
        public readonly string Name;
        public bool Check, Pressed, Released, Repeating;

        public VirtualButton(string name) => Name = name;

        /// <summary>Moves the button to this frame's state.</summary>
        public void Set(bool down, bool pressedNow)
        {
            Pressed = pressedNow || (down && !Check);
            Released = Check && !down;
            Check = down || pressedNow;
        }

        public static implicit operator bool(VirtualButton button) => button.Check;
    }

    public class VirtualIntegerAxis
    {
        private readonly VirtualButton negative, positive;

        public VirtualIntegerAxis(VirtualButton negative, VirtualButton positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        public int Value => (positive.Check ? 1 : 0) - (negative.Check ? 1 : 0);

        public static implicit operator int(VirtualIntegerAxis axis) => axis.Value;
    }
}

namespace Celeste
{
    using Monocle;

    public enum RumbleStrength { Medium, Strong }
    public enum RumbleLength { Medium }

    public static class Input
    {
        public static readonly VirtualButton Jump = new("jump"), Dash = new("dash"), Talk = new("talk"),
            MenuLeft = new("left"), MenuRight = new("right"), MenuUp = new("up"), MenuDown = new("down");
        public static readonly VirtualIntegerAxis MoveX = new(MenuLeft, MenuRight), MoveY = new(MenuUp, MenuDown);
        public static readonly VirtualButton[] Buttons = { Jump, Dash, Talk, MenuLeft, MenuRight, MenuUp, MenuDown };

        public static bool DashPressed => Dash.Pressed;

        /// <summary>One frame of input: the buttons held, and those pressed on this frame.</summary>
        public static void Feed(ICollection<string> held, ICollection<string> pressed)
        {
            foreach (VirtualButton button in Buttons)
                button.Set(held.Contains(button.Name), pressed.Contains(button.Name));
        }

        /// <summary>
        /// Does nothing here; the game's Input.Rumble vibrates the gamepad.
        /// </summary>
        public static void Rumble(RumbleStrength strength, RumbleLength length) { }
    }
}
