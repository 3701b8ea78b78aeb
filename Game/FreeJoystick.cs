/*
 * A floating on-screen joystick. Pressing this UI element shows the stick at the press point and
 * claims that pointer; dragging moves the stick up to MovementRange pixels away; releasing hides
 * it and returns the axes to zero. The stick offset divided by MovementRange feeds
 * CrossPlatformInputManager virtual axes, which are registered in OnEnable and removed in
 * OnDisable. Only one pointer drives it at a time, and other pointers are ignored until that one
 * is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

public class FreeJoystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public enum AxisOption
    {
        Both, // Use both
        OnlyHorizontal, // Only horizontal
        OnlyVertical // Only vertical
    }

    public int MovementRange = 100;
    public AxisOption axesToUse = AxisOption.Both;
    public string horizontalAxisName = "Horizontal";
    public string verticalAxisName = "Vertical";

    /// <summary>
    /// Marks that no pointer is tracked; -100 stays clear of the small negative ids that
    /// EventSystems gives the mouse.
    /// </summary>
    const int TouchIdNone = -100;

    int currentTouchid = TouchIdNone;

    Vector2 m_StartPos;
    
    bool m_UseX; // Toggle for using the x axis
    bool m_UseY; // Toggle for using the Y axis
    CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
    CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input


    public GameObject stickBase;

    public GameObject stick;


    void OnEnable()
    {
        CreateVirtualAxes();
    }

    void Start()
    {
        stickBase.SetActive(false);
        stick.SetActive(false);
    }
    
    void Update()
    {

    }

    void SetVisible(bool visible)
    {
        stickBase.SetActive(visible);
        stick.SetActive(visible);
    }

    void HandleTouch(int touchId, Vector2 position, TouchPhase phase)
    {
        if (currentTouchid == TouchIdNone)
        {
            // Setting starting position
            if (phase == TouchPhase.Began)
            {
                SetVisible(true);
                currentTouchid = touchId;
                // The joystick object jumps to the press point, which becomes the centre that all
                // later offsets are measured from.
                transform.position = m_StartPos = position;
                UpdateVirtualAxes(m_StartPos);
            }
        }
        else
        {
            if (touchId == currentTouchid && (phase == TouchPhase.Ended || phase == TouchPhase.Canceled))
            {
                SetVisible(false);
                currentTouchid = TouchIdNone;
                // After release the tracked id is cleared, so the stick update below is skipped
                // and the axes stay at zero.
                stick.transform.position = stickBase.transform.position = m_StartPos;

                UpdateVirtualAxes(m_StartPos);
            }
        }

        // Updating the position of stick
        if (touchId == currentTouchid)
        {
            // This block also runs for a press that has just begun; there the position equals the
            // centre and the offset is zero.
            Vector2 result = Vector2.zero;
            if (m_UseX && m_UseY)
            {
                Vector2 diff = position - m_StartPos;

                // Clamp radius
                float length = diff.magnitude;
                // Clamping keeps the direction: with MovementRange 100, a drag of (300, 400),
                // length 500, becomes (60, 80).
                if (length > MovementRange)
                {
                    diff = diff * MovementRange / length;
                }
                result += diff;
            }
            else if (m_UseX)
            {
                // Single-axis modes truncate the offset to whole pixels and clamp it to
                // ±MovementRange.
                int axis = (int) (position.x - m_StartPos.x);
                axis = Mathf.Clamp(axis, -MovementRange, MovementRange);
                result.x += axis;
            }
            else if (m_UseY)     
            {
                int axis = (int)(position.y - m_StartPos.y); 
                axis = Mathf.Clamp(axis, -MovementRange, MovementRange);
                result.y += axis;
            }

            stick.transform.localPosition = result;

            // The axes are read from the stick's world position after the local offset is applied.
            UpdateVirtualAxes(stick.transform.position);
        }
    }

    void UpdateVirtualAxes(Vector2 value)
    {
        // The two sign flips cancel, so each axis ends up as (value − centre) / MovementRange. A
        // stick at (60, 80) from the centre with range 100 gives horizontal 0.6 and vertical 0.8,
        // and passing the centre gives 0.
        Vector2 delta = m_StartPos - value;

        delta.y = -delta.y;
        delta /= MovementRange;

        if (m_UseX)
        {
            m_HorizontalVirtualAxis.Update(-delta.x);
        }

        if (m_UseY)
        {
            m_VerticalVirtualAxis.Update(delta.y);
        }
    }

    void CreateVirtualAxes()
    {
        // set axes to use
        m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal);
        m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical);

        // create new axes based on axes to use
        if (m_UseX)
        {
            m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
        }
        if (m_UseY)
        {
            m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
        }
    }

    void OnDisable()
    {
        // remove the joysticks from the cross platform input
        if (m_UseX)
        {
            m_HorizontalVirtualAxis.Remove();
        }
        if (m_UseY)
        {
            m_VerticalVirtualAxis.Remove();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        HandleTouch(eventData.pointerId, eventData.position, TouchPhase.Began);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        HandleTouch(eventData.pointerId, eventData.position, TouchPhase.Ended);
    }

    public void OnDrag(PointerEventData eventData)
    {
        HandleTouch(eventData.pointerId, eventData.position, TouchPhase.Moved);
    }
}
