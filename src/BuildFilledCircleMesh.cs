/*
 * Builds a flat disc as a triangle fan: one centre vertex plus elements rim vertices spaced evenly
 * around the z axis. The result is written into the MeshFilter's shared mesh, and a mesh is
 * created if none is assigned. Awake can drop the current mesh so a fresh one is built. Update
 * rebuilds whenever radius or elements differs from the values saved at the last build, or when
 * the mesh is gone. Every rebuild reallocates all arrays, and busy blocks a nested rebuild.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof(MeshRenderer))]
public class BuildFilledCircleMesh : MonoBehaviour {
    Vector3[] allVertices = new Vector3[0];
    Vector2[] allUVs = new Vector2[0];
    int[] allTriangles = new int[0];
    Vector3[] allNormals = new Vector3[0];

    /// <summary>
    /// These are the inputs at the last rebuild, which Update compares against. elements is saved
    /// before it is raised to 3, so a value of 2 causes one more rebuild, after which both read 3.
    /// </summary>
    int savedElements;
    float savedRadius;

    public Mesh mesh;
    bool busy;

    public int elements = 16;
    public float radius = 50;
    public Vector2 uv1 = new Vector2(0, 0);
    public Vector2 uv2 = new Vector2(0, 1);

    public bool createNewMeshInAwake = true;
    public bool generateNormals = true;

    void Awake() {
        if (createNewMeshInAwake) {
            MeshFilter mf = transform.GetComponent<MeshFilter>();
            if (mf) {
                mf.sharedMesh = null;
            }
            mesh = null;
            RecalculateMesh();
        }
    }
    void RecalculateMesh() {
        if (busy) {
            return;
        }

        busy = true;

        savedRadius = radius;
        savedElements = elements;

        if (elements <= 2) {
            Debug.LogWarning("Number of elements can't be < 3", gameObject);
            elements = 3;
        }

        allVertices = new Vector3[elements + 1];
        allUVs = new Vector2[elements + 1];
        allTriangles = new int[elements * 6];

        if (generateNormals) {
            allNormals = new Vector3[elements + 1];
        }

        if (!gameObject.GetComponent("MeshFilter")) {
            gameObject.AddComponent<MeshFilter>();
        }

        if (!gameObject.GetComponent("MeshRenderer")) {
            gameObject.AddComponent<MeshRenderer>();
        }

        // Awake clears this field and the filter's mesh, so a new mesh is always created there.
        // Otherwise the existing shared mesh is reused and cleared.
        if (!mesh) {
            mesh = GetComponent<MeshFilter>().sharedMesh;

        }

        if (!mesh) {
            mesh = new Mesh();
            mesh.name = "Filled Circle Mesh for " + gameObject.name;

            GetComponent<MeshFilter>().sharedMesh = mesh;
        }

        mesh.Clear();

        allVertices[0] = Vector3.zero;
        if (generateNormals) {
            allNormals[0] = Vector3.forward;
        }

        allUVs[0] = uv1;

        // Rim vertex i sits at (i - 1) * angle around -z from (0, radius, 0); with 16 elements the
        // step is 22.5 degrees.
        float angle = 360f / elements;
        float currentAngle = 0;
        Quaternion rotation = Quaternion.identity;

        for (int i = 1; i <= elements; i++) {
            rotation = Quaternion.AngleAxis(currentAngle, -Vector3.forward);
            allVertices[i] = rotation * new Vector3(0, radius, 0);

            if (generateNormals) {
                allNormals[i] = Vector3.forward;
            }

            allUVs[i] = uv2;

            // Triangle i is (0, i, i + 1), and the last one wraps to vertex 1; with 3 elements
            // this gives (0,1,2), (0,2,3) and (0,3,1).
            allTriangles[(i - 1) * 3] = 0;
            allTriangles[((i - 1) * 3) + 1] = i;

            if (i + 1 <= elements) {
                allTriangles[((i - 1) * 3) + 2] = i + 1;
            } else {
                allTriangles[((i - 1) * 3) + 2] = 1;
            }

            currentAngle += angle;
        }

        mesh.vertices = allVertices;
        mesh.uv = allUVs;
        mesh.triangles = allTriangles;
        if (generateNormals) {
            mesh.normals = allNormals;
        }

        mesh.bounds = new Bounds(Vector3.zero, new Vector3(radius * 2, radius * 2, 0.1f));

        busy = false;
    }


    void Update() {
        if (radius != savedRadius || elements != savedElements || mesh == null) {
            RecalculateMesh();
        }
    }
}
