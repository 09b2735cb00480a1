/*
 * Shows the cursor whenever the mouse moves more than one pixel between frames, and hides it again
 * after five seconds without such movement.
 */
using UnityEngine;

public class MouseHider : MonoBehaviour
{
    bool isCountingDown;
    float timer;
    Vector2 previousPosition;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        if (Vector2.Distance(previousPosition, Input.mousePosition) > 1)
        {
            Cursor.visible = true;
            isCountingDown = true;
            // Each move resets the timer and restarts the five-second wait, so steady movement
            // keeps the cursor visible.
            timer = 0;
        }

        if (isCountingDown)
        {
            timer += Time.deltaTime;

            if (timer > 5)
            {
                timer = 0;
                isCountingDown = false;
                Cursor.visible = false;
            }
        }

        previousPosition = Input.mousePosition;
    }
}
