using TerrainEngine;
using UnityEngine;

/// <summary>
/// Touch-screen editing tool: two on-screen joysticks (camera move, cursor nudge), range buttons
/// for the tool size, and left/right taps (one or two fingers, or the mouse buttons) to remove or add.
/// </summary>
public class TouchControl : ITerrainModifier
{
    /// <summary>
    /// State of an on-screen button or joystick, set by the touch UI.
    /// </summary>
    [System.Serializable]
    public class TouchInput
    {
        public Vector2 position;
        public bool Pressed;

        public bool IsKeyDown()
        {
            return Pressed;
        }
    }

    public Transform cameraTransform;
    public Vector3 CursorOffset;
    public Rigidbody targetRigid;
    public float Speed = 10f;
    public TouchInput RangeIncButton = new TouchInput();
    public TouchInput RangeDecButton = new TouchInput();
    public TouchInput LeftJoystik = new TouchInput();
    public TouchInput RightJoystik = new TouchInput();

    public override void Start()
    {
        base.Start();
        if (cameraTransform == null)
            cameraTransform = transform;
        if (Manager == null)
            Manager = TerrainManager.Instance;
    }

    public virtual void Update()
    {
        if (Manager == null)
            Manager = TerrainManager.Instance;
        if (targetRigid != null)
            UpdateCamera();
        UpdateDistance();
        UpdateCursor();
        if (IsFlushing())
            return;
        // A new touch is a tap: with one finger down a left tap, with more a right tap. The mouse
        // buttons do the same.
        if (Input.touchCount > 0 && Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Began)
        {
            if (Input.touchCount == 1)
                OnLeftDown();
            else
                OnRightDown();
        }
        else if (InputManager.GetMouseButtonDown(0))
            OnLeftDown();
        else if (InputManager.GetMouseButtonDown(1))
            OnRightDown();
    }

    public virtual void OnLeftDown()
    {
    }

    public virtual void OnRightDown()
    {
    }

    public virtual void UpdateDistance()
    {
    }

    public virtual void UpdateCamera()
    {
    }
}
