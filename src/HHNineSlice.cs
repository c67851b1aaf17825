/*
 * Builds a nine-slice quad for a MeshRenderer from a sprite, so the corners keep a fixed size
 * while the middle row and column stretch. The mesh is a 4x4 vertex grid sized by width and
 * height, with corner cells of cornerWidth by cornerHeight in world units. CreateMesh is the only
 * builder and nothing in this component calls it, so a caller must invoke it after setting the
 * fields. It pushes the sprite's texture either through a per-renderer MaterialPropertyBlock or
 * onto the shared material, then hands the new mesh to the MeshFilter. IsValid reports whether a
 * mesh has been built.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class HHNineSlice : MonoBehaviour
{
    [SerializeField]
    [Tooltip("cached MeshFilter")]
    private MeshFilter thisMeshFilter;

    [SerializeField]
    [Tooltip("cached Renderer")]
    private Renderer thisRenderer;

    /// <summary>
    /// Not serialized; only CreateMesh assigns it, and IsValid reads it.
    /// </summary>
    private Mesh thisMesh;

    [SerializeField]
    [Tooltip("9 sliced sprite")]
    private Sprite useSprite;

    [SerializeField]
    [Tooltip("If True, calculate Normals")]
    private bool calculateNormals;

    /// <summary>
    /// Chooses how CreateMesh applies the sprite texture: per renderer through pBlock when true,
    /// otherwise onto the renderer's shared material.
    /// </summary>
    [SerializeField]
    private bool bUseMaterialPropertyBlock;
    private MaterialPropertyBlock pBlock;

    /// <summary>
    /// Full size of the quad, centred on the local origin, so the mesh spans plus and minus half of
    /// each value.
    /// </summary>
    [SerializeField]
    [Tooltip("Unity Unit")]
    private float width = 1.0f;

    [SerializeField]
    [Tooltip("Unity Unit")]
    private float height = 1.0f;

    /// <summary>
    /// Fixed size of each corner cell. The middle column gets width - 2 * cornerWidth, so width 1
    /// with cornerWidth 0.2 puts the column edges at x = -0.5, -0.3, 0.3, 0.5. If cornerWidth
    /// exceeds half the width, the inner columns cross over.
    /// </summary>
    [SerializeField]
    [Tooltip("Border Thickness, Unity Unit")]
    private float cornerWidth = 0.2f;

    [SerializeField]
    [Tooltip("Border Thickness, Unity Unit")]
    private float cornerHeight = 0.2f;

    /// <summary>
    /// Valid when the thisMesh exists.
    /// </summary>
    public bool IsValid
    {
        get { return thisMesh != null; }
    }

    private void OnEnable()
    {
        // The block is created here, and also in CreateMesh when bUseMaterialPropertyBlock is
        // turned on after enable.
        if (bUseMaterialPropertyBlock && pBlock == null)
        {
            pBlock = new MaterialPropertyBlock();
        }
    }

    public void CreateMesh()
    {
        // With no sprite or a missing cached component nothing changes, and any mesh built earlier
        // stays on the filter.
        if(useSprite == null 
            || thisMeshFilter == null 
            || thisRenderer == null)

        {
            return;
        }

        // Replace Material Main Texture
        if (bUseMaterialPropertyBlock)
        {
            if (pBlock == null)
            {
                pBlock = new MaterialPropertyBlock();
            }
            // The block overrides _MainTex on this renderer only and leaves the shared material as
            // it is for other renderers.
            pBlock.SetTexture("_MainTex", useSprite.texture);
            thisRenderer.SetPropertyBlock(pBlock);
        }
        else
        {
            // Writing to sharedMaterial changes the material for every renderer using it. Passing
            // null clears any block left by an earlier call made with the flag on, which would
            // otherwise hide this texture.
            thisRenderer.sharedMaterial.mainTexture = useSprite.texture;
            thisRenderer.SetPropertyBlock(null);
        }


        // UVs are computed in normalized texture space: the sprite rect and border, given in
        // pixels, are divided by the full texture size, so the sprite can sit anywhere in an
        // atlas.
        Rect rectUse = useSprite.textureRect;
        float textureWidth = useSprite.texture.width, textureHeight = useSprite.texture.height;

        float halfWidth = width * 0.5f, halfHeight = height * 0.5f;
        // Example: a 256x256 texture with rect (64, 0, 128, 128) and border.x 32 gives ratio (0.5,
        // 0.5), offset (0.25, 0) and border 0.125, so the four UV columns are 0.25, 0.375, 0.625
        // and 0.75.
        Vector2 ratio = new Vector2(rectUse.width / textureWidth, rectUse.height / textureHeight);

        Vector2 useSpriteOffset = new Vector2(rectUse.x / textureWidth, rectUse.y / textureHeight);
        // Only border.x and border.y are read: the inner UV columns sit border.x in from both
        // sides of the rect, and the inner rows sit border.y in from the bottom and the top.
        Vector2 useSpriteBorder = new Vector2(useSprite.border.x / textureWidth, useSprite.border.y / textureHeight);

        // Each call makes a fresh mesh; MarkDynamic hints that it may be rebuilt often.
        thisMesh = new Mesh();
        thisMesh.name = "HHNineSlice";
        thisMesh.MarkDynamic();

        // A vertex's index is row * 4 + column, with row 0 at the bottom edge and column 0 at the
        // left edge. Vertices are assigned first because the UV, normal and index arrays that
        // follow must match this count.
        thisMesh.vertices = new Vector3[]
        {
                new Vector3(-halfWidth, -halfHeight, 0),
            new Vector3(-halfWidth + cornerWidth, -halfHeight, 0),
            new Vector3(halfWidth - cornerWidth, -halfHeight, 0),
                new Vector3( halfWidth, -halfHeight, 0),

                new Vector3(-halfWidth, -halfHeight + cornerHeight, 0),
            new Vector3(-halfWidth + cornerWidth, -halfHeight + cornerHeight, 0),
            new Vector3( halfWidth - cornerWidth,  -halfHeight + cornerHeight, 0),
                new Vector3(halfWidth,  -halfHeight + cornerHeight, 0),

                new Vector3(-halfWidth, halfHeight - cornerHeight, 0),
            new Vector3(-halfWidth + cornerWidth, halfHeight - cornerHeight, 0),
            new Vector3( halfWidth - cornerWidth, halfHeight- cornerHeight, 0),
                new Vector3(halfWidth, halfHeight - cornerHeight, 0),

                new Vector3(-halfWidth, halfHeight, 0),
            new Vector3(-halfWidth + cornerWidth, halfHeight, 0),
            new Vector3( halfWidth - cornerWidth, halfHeight, 0),
                new Vector3(halfWidth, halfHeight, 0)

        };

        // UVs follow the same row * 4 + column order as the vertices, so each vertex samples the
        // matching crossing of the sprite's slice lines.
        thisMesh.uv = new Vector2[]
        {
                useSpriteOffset + new Vector2(0, 0),
            useSpriteOffset + new Vector2(useSpriteBorder.x, 0),
            useSpriteOffset + new Vector2(ratio.x - useSpriteBorder.x,  0),
                useSpriteOffset + new Vector2(ratio.x,  0),

                useSpriteOffset + new Vector2(0,  useSpriteBorder.y),
            useSpriteOffset + new Vector2(useSpriteBorder.x,  useSpriteBorder.y),
            useSpriteOffset + new Vector2(ratio.x - useSpriteBorder.x, useSpriteBorder.y),
                useSpriteOffset + new Vector2(ratio.x, useSpriteBorder.y),

                useSpriteOffset + new Vector2(0, ratio.y - useSpriteBorder.y),
            useSpriteOffset + new Vector2(useSpriteBorder.x, ratio.y - useSpriteBorder.y),
            useSpriteOffset + new Vector2(ratio.x - useSpriteBorder.x,  ratio.y - useSpriteBorder.y),
                useSpriteOffset + new Vector2(ratio.x,  ratio.y - useSpriteBorder.y),

                useSpriteOffset + new Vector2(0,  ratio.y),
            useSpriteOffset + new Vector2(useSpriteBorder.x,  ratio.y),
            useSpriteOffset + new Vector2(ratio.x - useSpriteBorder.x, ratio.y),
                useSpriteOffset + new Vector2(ratio.x, ratio.y)

        };

        if (calculateNormals)
        {
            // -Vector3.forward points toward -Z, the side the triangles face; when the flag is off
            // the mesh carries no normals at all.
            thisMesh.normals = new Vector3[]
            {
                // Same Normal
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,

                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,

                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,

                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward
            };
        }

        // Two triangles cover each of the 3x3 cells, for example 0, 4, 5 and 0, 5, 1 for the
        // bottom-left cell. Each is wound clockwise as seen from -Z, which Unity treats as the
        // front face.
        thisMesh.triangles = new int[]
        {
            //row 1
                0, 4, 5,
                0, 5, 1,

                1, 5, 6,
                1, 6, 2,

                2, 6, 7,
                2, 7, 3,

            //row 2

                4, 8, 9,
                4, 9, 5,
            
                5, 9, 10,
                5,10,6,

                6, 10, 11,
                6,11,7,

            // row 3
                8,12,13,
                8,13,9,

                9,13,14,
                9,14,10,

                10,14,15,
                10,15,11

        };
        thisMesh.RecalculateBounds();
        // The filter now shows the new mesh, and thisMesh keeps its reference, so IsValid turns
        // true.
        thisMeshFilter.sharedMesh = thisMesh;

    }
}
