/*
 * Builds a square scaffold from sprites: Generate makes four faces of size parts each and places
 * them on the four sides, half of size from the transform. The object's own renderer stays on only
 * when withMainSprite is set. Generate uses the renderer cached in Awake, so it must run after
 * Awake.
 */
using UnityEngine;
public class Scaffold:MonoBehaviour
{
    public int size;
    public Sprite LeftSprite;
    public Sprite RightSprite;
    public bool withMainSprite;

    private Renderer renderer;

    private void Awake()
    {
        renderer = this.GetComponent<Renderer>();
    }

    public void Generate()
    {
        float offset = size*.5f;
        var leftFace = BuildFace(true);
        var middleLeftFace = BuildFace(false);
        var middleRightFace = BuildFace(false);
        var rightFace = BuildFace(true);
        // Faces built with isLeft spread along z, so they sit at ±x; the others spread along x and
        // sit at ±z.
        leftFace.transform.position = transform.position + new Vector3(-offset, 0, 0);
        middleLeftFace.transform.position = transform.position + new Vector3(0, 0, -offset);
        middleRightFace.transform.position = transform.position + new Vector3(0, 0, offset);
        rightFace.transform.position = transform.position + new Vector3(offset, 0, 0);
        renderer.enabled = withMainSprite;
    }

    GameObject BuildFace(bool isLeft)
    {
        int size = this.size;
        var face = new GameObject("Face");
        GameObject[] parts = new GameObject[size];
        for (int i = 0; i < size; i++)
        {
            parts[i] = CreateFacePart(isLeft);
            Transform part = parts[i].transform;
            part.parent = face.transform;
            // Centers the parts along the face: size 4 gives offsets -1.5, -0.5, 0.5 and 1.5.
            float offset = i - size*.5f+.5f;
            part.position = isLeft ? new Vector3(0, 0, offset) : new Vector3(offset, 0, 0);
        }

        face.transform.parent = transform;
        return face;
    }

    GameObject CreateFacePart(bool isLeft)
    {
        var part = new GameObject("Part");
        var spriteRenderer = part.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = isLeft ? LeftSprite : RightSprite;
        part.transform.parent = transform;
        // Every part gets the same fixed tilt, whichever sprite it shows.
        part.transform.rotation = Quaternion.Euler(48, -135, 0);
        return part;
    }
}
