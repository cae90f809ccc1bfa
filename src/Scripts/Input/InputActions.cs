/*
 * Holds the player's Move, Sprint and Jump actions under one Player group whose Enable and Disable
 * switch all three at once; each InputActions instance creates its own three actions.
 */
using UnityEngine.InputSystem;
namespace DungeonDelvers.Input
{
    // The class that Unity's Input System generates from the game's input actions asset.
    public class InputActions
    {
        public PlayerActions Player { get; } = new PlayerActions();

        public class PlayerActions
        {
            public InputAction Move { get; } = new InputAction("Move");
            public InputAction Sprint { get; } = new InputAction("Sprint");
            public InputAction Jump { get; } = new InputAction("Jump");

            public void Enable()
            {
                Move.Enable();
                Sprint.Enable();
                Jump.Enable();
            }

            public void Disable()
            {
                Move.Disable();
                Sprint.Disable();
                Jump.Disable();
            }
        }
    }
}
