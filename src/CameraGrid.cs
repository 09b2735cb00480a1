/*
 * Draws yellow composition guide lines over this camera's image after each render, even in edit
 * mode, using pass 0 of the assigned material. Each enabled option adds its own pair of lines in
 * each direction, and it logs an error and draws nothing until a material is set.
 */
using UnityEngine;
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraGrid : MonoBehaviour
{
    public Material mat;
    public bool RuleOfThirds = true;
    public bool CenterLine = true;

    void OnPostRender()
    {
        if (!mat)
        {
            Debug.LogError("Please Assign a material on the inspector");
            return;
        }

        GL.PushMatrix();
        mat.SetPass(0);
        // Vertices are given in screen pixels, from (0,0) at the bottom-left to (Screen.width,
        // Screen.height).
        GL.LoadPixelMatrix();
        GL.Begin(GL.LINES);
        GL.Color(Color.yellow);

        if (RuleOfThirds)
        {
            // Integer division: a 1000-pixel-high screen gives lines at 333 and 666.
            GL.Vertex3(0, Screen.height / 3, 0);
            GL.Vertex3(Screen.width, Screen.height / 3, 0);
            GL.Vertex3(0, Screen.height / 3 * 2, 0);
            GL.Vertex3(Screen.width, Screen.height / 3 * 2, 0);
            GL.Vertex3(Screen.width / 3, 0, 0);
            GL.Vertex3(Screen.width / 3, Screen.height, 0);
            GL.Vertex3(Screen.width / 3 * 2, 0, 0);
            GL.Vertex3(Screen.width / 3 * 2, Screen.height, 0);
        }

        if (CenterLine)
        {
            GL.Vertex3(Screen.width / 2, 0, 0);
            GL.Vertex3(Screen.width / 2, Screen.height, 0);
            GL.Vertex3(0, Screen.height / 2, 0);
            GL.Vertex3(Screen.width, Screen.height / 2, 0);
        }

        GL.End();
        GL.PopMatrix();
    }
}
