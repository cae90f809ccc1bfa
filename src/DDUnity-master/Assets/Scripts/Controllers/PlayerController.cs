/*
 * Drives the locally owned player with a CharacterController. Input callbacks only record the
 * desired direction and the sprint state. Update applies gravity, jumping, ground checks, smoothed
 * movement and facing each frame. Awake creates and enables the input actions, and OnDisable
 * unsubscribes and disables them. Movement, jumping and turning toward the movement direction are
 * skipped while ApplicationController reports typing, and nothing runs on copies the local client
 * does not own.
 */
using DungeonDelvers.BaseNetwork;
using DungeonDelvers.Input;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    [SerializeField] private float defaultSpeed = 2f;
    [SerializeField] private float sprintSpeed = 3.5f;
    [SerializeField] private float rotateSpeed = 2f;
    /// <summary>
    /// Jump apex height. JumpAndGravity turns it into a launch speed.
    /// </summary>
    [SerializeField] private float JumpHeight = 1.2f;
    [SerializeField] private float JumpTimeout = 0.25f;
    /// <summary>
    /// Downward acceleration, negative, added to verticalVelocity each frame.
    /// </summary>
    [SerializeField] private float Gravity = -15.0f;
    [SerializeField] private float FallTimeout = 0.15f;
    [SerializeField] private float groundedOffset = -0.14f;
    [SerializeField] private float groundedRadius = 0.28f;
    [SerializeField] private LayerMask groundLayerMask;
    [SerializeField] private float inputSmoothing = 1f;
    private bool grounded = true;
    /// <summary>
    /// Gravity is only added while the absolute vertical speed is below this value.
    /// </summary>
    private readonly float terminalVelocity = 53.0f;
    private InputActions inputManager;
    private CharacterController characterController;
    private float moveSpeed;
    private Vector2 horizontalTargetVector = Vector2.zero;
    private float verticalVelocity;
    private Vector3 inputDirection;
    private bool isSprinting = false;
    /// <summary>
    /// Countdown that must reach zero on the ground before another jump is allowed. It is reset to
    /// JumpTimeout while airborne.
    /// </summary>
    private float jumpTimeoutDelta;
    /// <summary>
    /// Reset to FallTimeout on the ground and counted down in the air.
    /// </summary>
    private float fallTimeoutDelta;
    private Vector3 groundCheckSphere;
    private NetworkObject netObject;

    public void Awake()
    {
        inputManager = new InputActions();
        characterController = GetComponent<CharacterController>();
        inputManager.Player.Enable();
        inputManager.Player.Move.performed += OnPlayerMove;
        inputManager.Player.Move.canceled += OnPlayerStop;
        inputManager.Player.Sprint.performed += OnSprintStateChange;
        netObject = GetComponent<NetworkObject>();

        moveSpeed = defaultSpeed;
    }

    public void OnDisable()
    {
        inputManager.Player.Move.performed -= OnPlayerMove;
        inputManager.Player.Move.canceled -= OnPlayerStop;
        inputManager.Player.Sprint.performed -= OnSprintStateChange;
        inputManager.Player.Disable();
    }

    private void OnPlayerMove(InputAction.CallbackContext context)
    {
        // Normalized, so diagonal input moves no faster than straight input.
        horizontalTargetVector = context.ReadValue<Vector2>().normalized;
    }
    private void OnPlayerStop(InputAction.CallbackContext context)
    {
        horizontalTargetVector = Vector2.zero;
    }

    /// <summary>
    /// Acts as a toggle on each performed event. The first press switches to sprintSpeed and the
    /// next switches back to defaultSpeed.
    /// </summary>
    private void OnSprintStateChange(InputAction.CallbackContext context)
    {
        if (!isSprinting)
        {
            if (inputManager.Player.Sprint.triggered)
            {
                isSprinting = true;
                moveSpeed = sprintSpeed;
            }
        }
        else
        {
            isSprinting = false;
            moveSpeed = defaultSpeed;
        }
    }

    /// <summary>
    /// Uses the grounded value from the previous frame's GroundedCheck, because Update calls it
    /// before GroundedCheck.
    /// </summary>
    private void JumpAndGravity()
    {
        if (grounded)
        {
            fallTimeoutDelta = FallTimeout;
            if (verticalVelocity < 0.0f)
            {
                // Holds a small downward speed while grounded, instead of letting the fall speed
                // keep building.
                verticalVelocity = -2f;
            }

            if (inputManager.Player.Jump.triggered && jumpTimeoutDelta <= 0.0f && !ApplicationController.Instance.isTyping)
            {
                // Launch speed that reaches JumpHeight under Gravity. With 1.2 and -15 this is
                // sqrt(36) = 6.
                verticalVelocity = Mathf.Sqrt(JumpHeight * -2f * Gravity);
            }

            if (jumpTimeoutDelta >= 0.0f)
            {
                jumpTimeoutDelta -= Time.deltaTime;
            }

        }
        else
        {
            jumpTimeoutDelta = JumpTimeout;

            if (fallTimeoutDelta >= 0.0f)
            {
                fallTimeoutDelta -= Time.deltaTime;
            }
        }

        // Gravity is also applied on the frame a jump starts, so the launch speed is reduced
        // slightly right away.
        if (System.Math.Abs(verticalVelocity) < System.Math.Abs(terminalVelocity))
        {
            verticalVelocity += Gravity * Time.deltaTime;
        }
    }
    private void GroundedCheck()
    {
        
        // Subtracts the offset from the y position, so the default -0.14 puts the sphere centre
        // 0.14 above the transform.
        groundCheckSphere = new Vector3(transform.position.x, transform.position.y - groundedOffset, transform.position.z);
        grounded = Physics.CheckSphere(groundCheckSphere, groundedRadius, groundLayerMask, QueryTriggerInteraction.Ignore);
    }

    private void Update()
    {
        if (!netObject.IsOwner)
        {
            return;
        }
        JumpAndGravity();
        GroundedCheck();
        
        // Gravity and the ground check above still advance while the window is unfocused, but no
        // movement is applied.
        if (!Application.isFocused)
        {
            return;
        }

        Vector3 moveDirection;

        if (!ApplicationController.Instance.isTyping)
        {
            moveDirection = (transform.right * horizontalTargetVector.x) + (transform.forward * horizontalTargetVector.y);
        }
        else
        {
            moveDirection = Vector3.zero;
        }

        // Eases the actual direction toward the target. At 60 fps with inputSmoothing 1, each
        // frame covers about 1/60 of the remaining gap.
        inputDirection = Vector3.Lerp(inputDirection, moveDirection, Time.deltaTime * inputSmoothing);

        // Horizontal and vertical motion are combined into one Move call, so collisions are
        // resolved once per frame.
        Vector3 ammountToMove = ((inputDirection * moveSpeed) * Time.deltaTime) + 
                                          (new Vector3(0f, verticalVelocity, 0f) * Time.deltaTime);
        characterController.Move(ammountToMove);

        // Skips turning when there is no direction, because LookRotation needs a non-zero vector.
        if (inputDirection != Vector3.zero)
        {
            Quaternion toRotation = Quaternion.LookRotation(inputDirection, Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, toRotation, rotateSpeed * Time.deltaTime);
        }
    }
}
