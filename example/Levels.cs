// The two levels of the game, "StartMenu" and "Game04", built in code: this is Unity's part (its scenes and
// inspector values), not the game's. Every texture is a blank placeholder named after the field it fills.
// Tests build their levels with these same builders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Levels
{
    /// <summary>
    /// Level names handed to Host.RegisterLevel in Register; Program loads START_MENU first, and
    /// GAME is reached only through the registered builder.
    /// </summary>
    public const string START_MENU = "StartMenu";
    public const string GAME = "Game04";

    // The project's layers (Unity's tag and layer settings), from layer 8 on.
    static readonly string[] LAYERS = { "Terrain", "Track", "Ghost", "LandscapeColliders", "Character", "Slider" };

    public static void Register()
    {
        // Layers are defined before the builders are registered because MakeBox and BuildGame04
        // look layers up by name through LayerMask.NameToLayer; with LAYERS in this order,
        // "Terrain" gets 8, "Track" 9 and so on up to "Slider" at 13.
        for (int i = 0; i < LAYERS.Length; i++)
        {
            Host.DefineLayer(8 + i, LAYERS[i]);
        }
        Host.RegisterLevel(START_MENU, BuildStartMenu);
        Host.RegisterLevel(GAME, BuildGame04);
    }

    // ------------------------------------------------------------------------------------------ shared pieces

    public static Texture2D Tex(string strName, int iWidth = 64, int iHeight = 64)
    {
        // No pixels are written, so the texture's name, set to the field it fills, is the only
        // thing that tells two placeholders of the same size apart.
        Texture2D texture = new Texture2D(iWidth, iHeight);
        texture.name = strName;
        return texture;
    }

    /// <summary>
    /// Each element is named after its index: Texs("maCosts", 5, 32, 16) yields maCosts[0] to
    /// maCosts[4], each 32 x 16, and an iCount of 0 gives an empty array.
    /// </summary>
    static Texture2D[] Texs(string strName, int iCount, int iWidth = 64, int iHeight = 64)
    {
        Texture2D[] aTextures = new Texture2D[iCount];
        for (int i = 0; i < iCount; i++)
        {
            aTextures[i] = Tex(strName + "[" + i + "]", iWidth, iHeight);
        }
        return aTextures;
    }

    static TextAsset Data(string strFile)
    {
        // Reads the whole file from the Data folder under the running program's base directory, so
        // a missing file makes File.ReadAllText throw while the level is being built.
        TextAsset asset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", strFile)));
        // The asset is named without its extension, so "Localization.txt" becomes "Localization".
        asset.name = Path.GetFileNameWithoutExtension(strFile);
        return asset;
    }

    static GameObject Make(string strName, Vector3 vPosition, Transform parent = null)
    {
        GameObject go = new GameObject(strName);
        if (parent != null)
        {
            go.transform.parent = parent;
        }
        // The position is set after parenting and is a world position, so the object lands at
        // vPosition whatever the parent's transform; without a parent it stays at the scene root.
        go.transform.position = vPosition;
        return go;
    }

    static GameObject MakeBox(string strName, Vector3 vPosition, Vector3 vSize, string strLayer, Transform parent = null)
    {
        GameObject go = Make(strName, vPosition, parent);
        // The layer name must already be defined by Register; the box collider gets size vSize
        // around the object's own position.
        go.layer = LayerMask.NameToLayer(strLayer);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>().size = vSize;
        return go;
    }

    static Material Mat(string strName)
    {
        // Every material uses the shader found under the name "Diffuse", and only the name differs
        // between them.
        Material material = new Material(Shader.Find("Diffuse"));
        material.name = strName;
        return material;
    }

    static AnimationCurve Curve(params float[] aTimeValuePairs)
    {
        AnimationCurve curve = new AnimationCurve();
        // Takes flat time, value pairs: Curve(0, 0, 0.1, 0, 0.3, 1, 10, 1) adds keys (0, 0), (0.1,
        // 0), (0.3, 1) and (10, 1); an odd trailing number is skipped because the loop needs i + 1
        // in range.
        for (int i = 0; i + 1 < aTimeValuePairs.Length; i += 2)
        {
            curve.AddKey(new Keyframe(aTimeValuePairs[i], aTimeValuePairs[i + 1]));
        }
        // The curve is passed by reference, so Railroad.MakeCurvePiecewiseLinear may hand back a
        // different curve object, and the one returned is whatever it leaves there.
        Railroad.MakeCurvePiecewiseLinear(ref curve);
        return curve;
    }

    /// <summary>
    /// Names of the custom styles Skin creates, one blank style per entry in this order; "-------"
    /// becomes a style like any other.
    /// </summary>
    static readonly string[] STYLES =
    {
        "MenuButton", "BigMenuButton", "SmallMenuButton", "LegalInfo", "BackButton", "MenuLabel",
        "BigFatToggleButton", "UndoButton", "RotateClockwise", "RotateCounterClockwise", "Box", "Tooltip",
        "TooltipSmall", "-------", "DialogTriangle", "Shift", "SpeedLabel", "StructureBubble", "WindowDjinn",
        "TitleDjinn", "TriangleDjinn", "LabelDjinn", "StructureThumb", "BlackVeil", "StructureName",
        "StructureCostRemark", "StructureLabel", "CenteredIllustration", "DigCost", "AlphaBlack", "Info",
        "InfoBig", "Warning"
    };

    public static GUISkin Skin()
    {
        // Every call builds a fresh skin; each level builder makes one and passes the same object
        // to all of its components.
        List<GUIStyle> lStyles = new List<GUIStyle>();
        foreach (string strStyle in STYLES)
        {
            GUIStyle style = new GUIStyle();
            style.name = strStyle;
            lStyles.Add(style);
        }
        // The three lookups need these names to be present in STYLES; they give
        // "BigFatToggleButton" a width of 120 and "StructureBubble" a fixed 64 x 64.
        lStyles.Find(s => s.name == "BigFatToggleButton").fixedWidth = 120;
        lStyles.Find(s => s.name == "StructureBubble").fixedWidth = 64;
        lStyles.Find(s => s.name == "StructureBubble").fixedHeight = 64;
        GUISkin skin = new GUISkin();
        skin.name = "GameSkin";
        skin.customStyles = lStyles.ToArray();
        return skin;
    }

    // The singletons present in both levels; each on its own object, as Singleton destroys a duplicate's object.
    static void BuildCommonSingletons(GUISkin skin)
    {
        // Both level builders call this before anything else, so Localized has its text table from
        // Data/Localization.txt before the level's other components are added.
        Localized localized = new GameObject("Localized").AddComponent<Localized>();
        localized.mTextTable = Data("Localization.txt");

        LoadingInterface loading = new GameObject("LoadingInterface").AddComponent<LoadingInterface>();
        loading.mSkin = skin;
        // LoadingInterface and MenuInterface each receive their own "mBlack" texture, not a shared
        // one.
        loading.mBlack = Tex("mBlack");

        new GameObject("Version").AddComponent<Version>();
    }

    // ------------------------------------------------------------------------------------------ StartMenu

    public static void BuildStartMenu()
    {
        // The same skin goes to LoadingInterface and MenuInterface.
        GUISkin skin = Skin();
        BuildCommonSingletons(skin);

        MenuInterface menu = new GameObject("MenuInterface").AddComponent<MenuInterface>();
        menu.mBlack = Tex("mBlack");
        menu.mQuitIcon = Tex("mQuitIcon", 32, 32);
        menu.mSkin = skin;
        menu.mLogos = Tex("mLogos", 800, 200);
        // Legal and credits texts are read from the Data folder at build time, like the
        // localization table.
        menu.mLegalInfo = Data("Legal.txt");
        menu.mCredits = Data("Credits.txt");

        ScrollingLandscape landscape = new GameObject("ScrollingLandscape").AddComponent<ScrollingLandscape>();
        // The landscape layers differ only in name and size, from 512 x 128 up to 1024 x 400.
        landscape.mForeground = Tex("mForeground", 512, 128);
        landscape.mTrain = Tex("mTrain", 256, 64);
        landscape.mBackground1 = Tex("mBackground1", 640, 256);
        landscape.mBackground2 = Tex("mBackground2", 1024, 400);
    }

    // ------------------------------------------------------------------------------------------ Game04

    // The terrain: 10 x 10 units, hills, a river valley along z = 0 and a low shore to the west (the sea).
    public static float TerrainHeight(float x, float z)
    {
        // Base height 0.15, plus a 0.25 hill around (2, 2.5) and a 0.3 hill around (-2.5, -1.5),
        // minus a 0.15-deep trough centred on z = 0; at the origin this gives about 0.15 + 0.0015
        // + 0.018 - 0.15, roughly 0.019.
        float fHeight = 0.15f;
        fHeight += 0.25f * Mathf.Exp(-((x - 2f) * (x - 2f) + (z - 2.5f) * (z - 2.5f)) / 2f);
        fHeight += 0.3f * Mathf.Exp(-((x + 2.5f) * (x + 2.5f) + (z + 1.5f) * (z + 1.5f)) / 3f);
        fHeight -= 0.15f * Mathf.Exp(-(z * z) / 0.5f);
        // Clamp01 keeps this ramp at 0 east of x = -3.5 and caps it at 0.3 from x = -5 westward;
        // at x = -4.25 it subtracts 0.15.
        fHeight -= 0.3f * Mathf.Clamp01((-3.5f - x) / 1.5f);
        return fHeight;
    }

    static Mesh TerrainMesh(int iCells, float fSize)
    {
        // A grid of (iCells + 1) squared vertices: the 40 cells used for Game04 give 1681 vertices
        // spaced 0.25 apart over 10 units.
        Vector3[] aVertices = new Vector3[(iCells + 1) * (iCells + 1)];
        Vector2[] aUV = new Vector2[aVertices.Length];
        for (int i = 0; i <= iCells; i++)
        {
            for (int j = 0; j <= iCells; j++)
            {
                // x and z both run from -fSize / 2 to +fSize / 2 inclusive, with i stepping x and
                // j stepping z; vertex (i, j) is stored at i * (iCells + 1) + j.
                float x = -fSize / 2 + fSize * i / iCells;
                float z = -fSize / 2 + fSize * j / iCells;
                aVertices[i * (iCells + 1) + j] = new Vector3(x, TerrainHeight(x, z), z);
                aUV[i * (iCells + 1) + j] = new Vector2((float)i / iCells, (float)j / iCells);
            }
        }
        // Two triangles of three indices per cell: 40 cells a side gives 9600 indices.
        int[] aTriangles = new int[iCells * iCells * 6];
        int k = 0;
        for (int i = 0; i < iCells; i++)
        {
            for (int j = 0; j < iCells; j++)
            {
                int a = i * (iCells + 1) + j;
                // b is the same z one column further in x, so the cell's corners are a, a + 1
                // (next z), b and b + 1; both triangles share the a + 1, b diagonal.
                int b = a + iCells + 1;
                aTriangles[k++] = a; aTriangles[k++] = a + 1; aTriangles[k++] = b;
                aTriangles[k++] = b; aTriangles[k++] = a + 1; aTriangles[k++] = b + 1;
            }
        }
        Mesh mesh = new Mesh();
        mesh.name = "Landscape";
        mesh.vertices = aVertices;
        mesh.uv = aUV;
        mesh.triangles = aTriangles;
        // Normals are derived from the triangles, so this follows their assignment.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    static Vector3 OnGround(float x, float z)
    {
        // Uses the height function itself, not the mesh: between grid vertices the mesh is flat,
        // so a point placed here can sit slightly above or below the drawn ground.
        return new Vector3(x, TerrainHeight(x, z), z);
    }

    // A pivot camera rig: pivot (position, yaw) -> vertical pivot (pitch) -> camera.
    static PivotCamera MakePivotCamera(string strName, PivotCameraType type, Vector3 vPivot, float fYaw, float fPitch, Vector3 vCameraLocal)
    {
        // Pivot and vertical pivot both sit at vPivot; only the camera is offset, in the vertical
        // pivot's local space, so with (0, 0, -6), yaw 0 and pitch 55 it ends about (0, 4.9, -3.4)
        // from the pivot, facing it.
        GameObject pivot = Make(strName + "Pivot", vPivot);
        pivot.transform.rotation = Quaternion.Euler(0, fYaw, 0);
        GameObject verticalPivot = Make(strName + "VerticalPivot", vPivot, pivot.transform);
        verticalPivot.transform.localRotation = Quaternion.Euler(fPitch, 0, 0);
        GameObject cameraObject = Make(strName, vPivot, verticalPivot.transform);
        cameraObject.transform.localPosition = vCameraLocal;
        cameraObject.transform.localRotation = Quaternion.identity;
        cameraObject.AddComponent<Camera>();
        PivotCamera pivotCamera = cameraObject.AddComponent<PivotCamera>();
        pivotCamera.mType = type;
        pivotCamera.mCameraPivot = pivot;
        pivotCamera.mVerticalCameraPivot = verticalPivot;
        // With the three roles of PivotCameraType, only the Landscape and Cliff cameras get a
        // scroll arrow object with a renderer.
        if (type != PivotCameraType.MasterCamera)
        {
            pivotCamera.mScrollArrow = Make(strName + "ScrollArrow", vPivot);
            pivotCamera.mScrollArrow.AddComponent<MeshRenderer>();
        }
        return pivotCamera;
    }

    // Structure plans: root, cost, output cross-section type, adequacies for road, city, deer path, water flow,
    // river and sea, min and max elevation over the terrain, orientation method, squeezes the train.
    static StructurePlan MakePlan(string strRoot, int iCost, CrossSectionType outputType, Adequacy[] aAdequacies,
                                  float fMinElevation, float fMaxElevation, EngineeringStructure.OrientationMethod method, bool bSqueeze)
    {
        // Keeps what follows the first '.': "#structure.girder_bridge" gives "girder_bridge"; with
        // no '.', IndexOf returns -1 and the whole root is kept.
        string strName = strRoot.Substring(strRoot.IndexOf('.') + 1);
        StructurePlan plan = new GameObject("Plan_" + strName).AddComponent<StructurePlan>();
        plan.mlocRoot = strRoot;
        plan.miCost = iCost;
        plan.mOutputCrossSectionType = outputType;
        plan.maAdequaciesForObstacleTypes = aAdequacies;
        plan.mfMinElevation = fMinElevation;
        plan.mfMaxElevation = fMaxElevation;
        plan.mbSqueezeTrain = bSqueeze;
        // Each plan's three images are named after the plan, e.g. "mThumbnail_tunnel".
        plan.mImage = Tex("mImage_" + strName, 300, 200);
        plan.mThumbnail = Tex("mThumbnail_" + strName, 48, 48);
        plan.mBigThumbnail = Tex("mBigThumbnail_" + strName, 64, 64);

        // The model is a separate object; when called from MakePlans it is made inside the same
        // Host.Prefabs scope as the plan.
        GameObject model = new GameObject("Structure_" + strName);
        model.AddComponent<MeshRenderer>();
        plan.mStructurePrefab = model.AddComponent<EngineeringStructure>();
        plan.mStructurePrefab.mOrientationMethod = method;
        // Only shear-oriented structures get two child parts, 0.3 either side of the model along
        // z.
        if (method == EngineeringStructure.OrientationMethod.Shear)
        {
            plan.mStructurePrefab.mShearPartLeft = Make("ShearPartLeft", new Vector3(0, 0, -0.3f), model.transform);
            plan.mStructurePrefab.mShearPartRight = Make("ShearPartRight", new Vector3(0, 0, 0.3f), model.transform);
        }
        return plan;
    }

    static StructurePlan[] MakePlans()
    {
        // The one-letter aliases keep each row of the table on one line; a row's array reads road,
        // city, deer path, water flow, river and sea, in that order.
        const Adequacy I = Adequacy.Impossible, W = Adequacy.Wrong, F = Adequacy.Fine, O = Adequacy.Overkill;
        const EngineeringStructure.OrientationMethod FIX = EngineeringStructure.OrientationMethod.Fix;
        const EngineeringStructure.OrientationMethod TURN = EngineeringStructure.OrientationMethod.Turn;
        const EngineeringStructure.OrientationMethod SHEAR = EngineeringStructure.OrientationMethod.Shear;
        StructurePlan[] aPlans;
        // All plans and their models are created while the scope returned by Host.Prefabs is open;
        // it is disposed when the block ends.
        using (Host.Prefabs())
        {
            // Example row: the culvert costs 1, is Fine only over water flow, Wrong over deer
            // paths and rivers and Impossible elsewhere, and needs 0.05 to 0.3 of elevation; the
            // tunnel alone needs to be below -0.15 and squeezes the train.
            aPlans = new StructurePlan[]
            {
                MakePlan("#structure.dam", 1, CrossSectionType.All, new[] { W, W, W, W, I, I }, -10000f, 10000f, FIX, false),
                MakePlan("#structure.trench", 1, CrossSectionType.All, new[] { W, W, W, W, I, I }, -10000f, 10000f, FIX, false),
                MakePlan("#structure.culvert", 1, CrossSectionType.Dam, new[] { I, I, W, F, W, I }, 0.05f, 0.3f, TURN, false),
                MakePlan("#structure.underpass", 2, CrossSectionType.Dam, new[] { F, W, O, O, I, I }, 0.1f, 0.3f, TURN, false),
                MakePlan("#structure.wildlife_passage", 2, CrossSectionType.Dam, new[] { W, I, F, O, I, I }, 0.1f, 0.3f, TURN, false),
                MakePlan("#structure.girder_bridge", 3, CrossSectionType.Viaduct, new[] { F, W, O, O, F, I }, 0.1f, 0.4f, SHEAR, false),
                MakePlan("#structure.arch_bridge", 4, CrossSectionType.Viaduct, new[] { O, F, O, O, F, I }, 0.15f, 0.6f, FIX, false),
                MakePlan("#structure.viaduct", 5, CrossSectionType.Viaduct, new[] { O, F, O, O, O, W }, 0.2f, 10000f, FIX, false),
                MakePlan("#structure.cable_stayed_bridge", 5, CrossSectionType.ViaductDense, new[] { O, O, O, O, O, F }, 0.2f, 10000f, FIX, false),
                MakePlan("#structure.tunnel", 4, CrossSectionType.Tunnel, new[] { F, F, F, F, F, I }, -10000f, -0.15f, FIX, true),
            };
            // Index 8 is the cable-stayed bridge, the only plan with a variable cost; reordering
            // the table would move this flag to another plan.
            aPlans[8].mbVariableCost = true;
        }
        return aPlans;
    }

    static CurveSlider MakeSliderPrefab()
    {
        using (Host.Prefabs())
        {
            // A 0.15-unit box on the "Slider" layer; returning from inside the using block still
            // disposes the prefab scope first.
            GameObject slider = MakeBox("TransitionSlider", Vector3.zero, new Vector3(0.15f, 0.15f, 0.15f), "Slider");
            return slider.AddComponent<CurveSlider>();
        }
    }

    static Character MakeMayor(string strName, string strLocName, Vector3 vPosition)
    {
        GameObject mayor = Make(strName, vPosition);
        Character character = mayor.AddComponent<Character>();
        character.mlocName = strLocName;
        // Model and collider are children of the mayor; the collider's centre is raised 0.1, so
        // its 0.3-high box spans from -0.05 to 0.25 above the mayor's position.
        character.mModel = Make(strName + "Model", vPosition, mayor.transform);
        character.mModel.AddComponent<MeshRenderer>();
        MakeBox(strName + "Collider", vPosition + new Vector3(0, 0.1f, 0), new Vector3(0.2f, 0.3f, 0.2f), "Character", mayor.transform);
        return character;
    }

    static TrainWheel MakeWheel(Train train, string strName, float fZ, TrainWheel otherWheel)
    {
        // The train object is made at the origin, so this world z equals the offset along the
        // train: Wheel1 sits 0.15 behind Wheel0.
        GameObject wheel = Make(strName, new Vector3(0, 0, fZ), train.transform);
        wheel.AddComponent<MeshRenderer>();
        TrainWheel trainWheel = wheel.AddComponent<TrainWheel>();
        // A wheel given a leading wheel links to it and gets a wagon 0.05 up and 0.07 ahead:
        // Wheel1 at z -0.15 has its wagon at -0.08, Wheel3 at -0.35 at -0.28.
        if (otherWheel != null)
        {
            trainWheel.mOtherWheel = otherWheel.gameObject;
            GameObject wagon = Make(strName + "Wagon", new Vector3(0, 0.05f, fZ + 0.07f), wheel.transform);
            wagon.AddComponent<MeshRenderer>();
            trainWheel.mWagon = wagon.AddComponent<TrainWagon>();
        }
        return trainWheel;
    }

    public static void BuildGame04()
    {
        // Objects are made roughly in the order they are needed: ground and its colliders,
        // scenery, the in-game interface, cameras, railroad, architect, evaluator, djinn, train,
        // and last the interface fields that refer to them.
        GUISkin skin = Skin();
        BuildCommonSingletons(skin);

        // Landscape
        GameObject landscape = Make("Landscape", Vector3.zero);
        landscape.layer = LayerMask.NameToLayer("Terrain");
        MeshFilter landscapeMesh = landscape.AddComponent<MeshFilter>();
        // 40 x 40 cells over 10 x 10 units; the collider below is given this same mesh object, so
        // what is drawn and what is hit match.
        landscapeMesh.sharedMesh = TerrainMesh(40, 10f);
        landscape.AddComponent<MeshRenderer>().material = Mat("Landscape");
        landscape.AddComponent<MeshCollider>().sharedMesh = landscapeMesh.sharedMesh;
        GameObject frame = Make("LandscapeFrame", Vector3.zero);
        frame.AddComponent<MeshRenderer>();

        // The river, road and sea are 4-unit-tall boxes on the LandscapeColliders layer, told
        // apart by tag: a 0.3-wide strip along z = 0 over the terrain's trough, a 0.12-wide road
        // at z = 2.6 turned 20 degrees, and a 1.4-wide band at x = -4.9 over the low western
        // shore.
        GameObject river = MakeBox("River", new Vector3(0, 0, 0), new Vector3(12f, 4f, 0.3f), "LandscapeColliders");
        river.tag = "River";
        GameObject road = MakeBox("Road", new Vector3(0, 0, 2.6f), new Vector3(12f, 4f, 0.12f), "LandscapeColliders");
        road.transform.rotation = Quaternion.Euler(0, 20f, 0);
        road.tag = "Road";
        GameObject sea = MakeBox("Sea", new Vector3(-4.9f, 0, 0), new Vector3(1.4f, 4f, 12f), "LandscapeColliders");
        sea.tag = "Sea";

        // Created empty; nothing here is parented to it, and IngameInterface receives it at the
        // end.
        GameObject rootLandscapeObjects = Make("_RootLandscapeObjects", Vector3.zero);
        GameObject forest = null;
        foreach (Vector3 vSpot in new[] { OnGround(2.5f, 1.2f), OnGround(-2f, 3f), OnGround(3f, -3f) })
        {
            GameObject tree = Make("Forest", vSpot);
            tree.AddComponent<MeshRenderer>();
            tree.AddComponent<MoveAtAwake>();
            // The null-coalescing keeps only the first tree, at (2.5, 1.2), which becomes the
            // single entry of maHideThoseInCutView.
            forest = forest ?? tree;
        }
        // The two cities lie just beyond the north and south ends of the track path, on opposite
        // sides of the river.
        GameObject poitiers = Make("CityPoitiers", OnGround(1.2f, 4.4f));
        poitiers.AddComponent<MeshRenderer>();
        poitiers.AddComponent<MoveAtAwake>();
        GameObject angouleme = Make("CityAngouleme", OnGround(-1.2f, -4.4f));
        angouleme.AddComponent<MeshRenderer>();
        angouleme.AddComponent<MoveAtAwake>();

        // In-game interface, before the cameras: its Start sets the active camera that the master camera follows.
        IngameInterface ingame = new GameObject("IngameInterface").AddComponent<IngameInterface>();

        // Master and move cameras share pivot, yaw 0, pitch 55 and a 6-unit arm; only the master
        // is tagged MainCamera, which Program's mouseat command relies on through Camera.main.
        PivotCamera masterCamera = MakePivotCamera("MasterCamera", PivotCameraType.MasterCamera, Vector3.zero, 0, 55, new Vector3(0, 0, -6));
        masterCamera.tag = "MainCamera";
        PivotCamera moveCamera = MakePivotCamera("MoveCamera", PivotCameraType.Landscape, Vector3.zero, 0, 55, new Vector3(0, 0, -6));
        // The dig camera stands west of the terrain at x = -6 with yaw 90, so it faces +x, pitched
        // only 10 degrees, with its zoom bounded between -8 and -4.
        PivotCamera digCamera = MakePivotCamera("DigCamera", PivotCameraType.Cliff, new Vector3(-6f, 0.2f, 0), 90, 10, new Vector3(0, 0, -2));
        digCamera.mfMinZoom = -8f;
        digCamera.mfMaxZoom = -4f;

        // Railroad
        Material trackMaterial = Mat("Track");
        Railroad railroad = new GameObject("Railroad").AddComponent<Railroad>();
        List<Waypoint> lWaypoints = new List<Waypoint>();
        // Track path in (x, z) from north to south, crossing the river at the origin; each
        // waypoint takes its height from TerrainHeight and its index 0 to 6 from its place in this
        // array.
        Vector2[] aPath = { new Vector2(0.6f, 4.2f), new Vector2(0.9f, 2.6f), new Vector2(0.4f, 1.2f), new Vector2(0f, 0f),
                            new Vector2(-0.5f, -1.4f), new Vector2(-0.7f, -2.8f), new Vector2(-0.6f, -4.2f) };
        for (int i = 0; i < aPath.Length; i++)
        {
            GameObject waypoint = Make("Waypoint" + i, OnGround(aPath[i].x, aPath[i].y));
            waypoint.AddComponent<MeshRenderer>();
            Waypoint point = waypoint.AddComponent<Waypoint>();
            point.miIndex = i;
            lWaypoints.Add(point);
        }
        railroad.maWaypoints = lWaypoints.ToArray();
        // The pre-start and post-end waypoints lie just outside the path at z = 4.9 and -4.9 and
        // get neither a renderer nor an index.
        railroad.mPreStartWaypoint = Make("PreStartWaypoint", OnGround(0.5f, 4.9f)).AddComponent<Waypoint>();
        railroad.mPostEndWaypoint = Make("PostEndWaypoint", OnGround(-0.6f, -4.9f)).AddComponent<Waypoint>();
        railroad.mTrackMaterial = trackMaterial;
        railroad.mTrackMaskMaterial = Mat("TrackMask");
        railroad.mGhostMaterial = Mat("Ghost");
        // Reads the material set on the landscape renderer above, the one made by
        // Mat("Landscape").
        railroad.mLandscapeMaterial = landscape.renderer.material;
        railroad.mUndergroundMaterial = Mat("Underground");
        // Keys for redness by slope: 0 up to slope 0.1, 1 from 0.3 to 10; blueness by curvature
        // likewise goes from 0 at 30 to 1 at 100.
        railroad.mSlopeToRedness = Curve(0f, 0f, 0.1f, 0f, 0.3f, 1f, 10f, 1f);
        railroad.mCurvatureToBlueness = Curve(0f, 0f, 30f, 0f, 100f, 1f, 1000f, 1f);
        // Speed keys: 300 on flat track, 250 at slope 0.1, 120 at 0.3 and 30 from slope 1 to 10;
        // by curvature, 300, 250 at 30, 100 at 100 and 30 from 300 to 10000.
        railroad.mSlopeToSpeed = Curve(0f, 300f, 0.1f, 250f, 0.3f, 120f, 1f, 30f, 10f, 30f);
        railroad.mCurvatureToSpeed = Curve(0f, 300f, 30f, 250f, 100f, 100f, 300f, 30f, 10000f, 30f);
        railroad.mTransitionSliderPrefab = MakeSliderPrefab();
        railroad.mLandscapeMesh = landscapeMesh;
        railroad.mLandscapeFrame = frame;
        railroad.maHideThoseInCutView = new[] { forest };
        List<Projector> lProjectors = new List<Projector>();
        for (int i = 0; i < 3; i++)
        {
            // All three projectors start at (-6, -1, 0), west of and below the terrain.
            lProjectors.Add(Make("TreasureProjector" + i, new Vector3(-6f, -1f, 0)).AddComponent<Projector>());
        }
        railroad.maTreasureProjectors = lProjectors.ToArray();
        // 9.6 units square in x and z around the origin, just inside the 10-unit terrain, and 20
        // units high.
        railroad.mBounds = new Bounds(Vector3.zero, new Vector3(9.6f, 20f, 9.6f));
        railroad.mWarningSignSlopeLeft = Tex("mWarningSignSlopeLeft", 32, 32);
        railroad.mWarningSignSlopeRight = Tex("mWarningSignSlopeRight", 32, 32);
        railroad.mWarningSignCurve = Tex("mWarningSignCurve", 32, 32);
        railroad.mWarningSignAngle = Tex("mWarningSignAngle", 32, 32);
        // The track's allowed elevation runs from -0.3 to 0.6.
        railroad.mfMaxElevation = 0.6f;
        railroad.mfMinElevation = -0.3f;

        // Architect
        Architect architect = new GameObject("Architect").AddComponent<Architect>();
        architect.mThumbnailNoStructure = Tex("mThumbnailNoStructure");
        architect.mIconMoneyBag = Tex("mIconMoneyBag", 16, 16);
        architect.maStructurePlans = MakePlans();
        architect.mFadeMaskLeft = Tex("mFadeMaskLeft", 40, 200);
        architect.mFadeMaskRight = Tex("mFadeMaskRight", 40, 200);
        architect.mIllustrationRiseTrack = Tex("mIllustrationRiseTrack", 200, 100);
        architect.mIllustrationLowerTrack = Tex("mIllustrationLowerTrack", 200, 100);
        // Indices into the MakePlans table (0 dam, 1 trench, 7 viaduct, 9 tunnel); they must
        // follow its order.
        architect.miDefaultPlanDam = 0;
        architect.miDefaultPlanTrench = 1;
        architect.miDefaultPlanViaduc = 7;
        architect.miDefaultPlanTunnel = 9;
        architect.mArrowLeft = Tex("mArrowLeft", 32, 200);
        architect.mArrowRight = Tex("mArrowRight", 32, 200);
        architect.maCosts = Texs("maCosts", 5, 32, 16);
        GameObject zoomRig = Make("ZoomCamRig", Vector3.zero);
        // Arm and camera are both placed at (0, 1, -1.5) in world space, so the camera starts at
        // the arm's origin.
        GameObject zoomArm = Make("ZoomCamArm", new Vector3(0, 1f, -1.5f), zoomRig.transform);
        zoomArm.transform.rotation = Quaternion.Euler(35, 0, 0);
        GameObject zoomCamera = Make("ZoomCam", new Vector3(0, 1f, -1.5f), zoomArm.transform);
        zoomCamera.AddComponent<Camera>();
        ZoomCam zoomCam = zoomCamera.AddComponent<ZoomCam>();
        // The zoom view is 400 x 250.
        zoomCam.miWidth = 400;
        zoomCam.miHeight = 250;
        architect.mZoomCam = zoomCam;

        // Evaluator and the two mayors
        SimpleEvaluator evaluator = new GameObject("SimpleEvaluator").AddComponent<SimpleEvaluator>();
        // Nine fill symbols of 80 x 80 and ten money heaps of 60 x 80.
        evaluator.maFillSymbols = Texs("maFillSymbols", 9, 80, 80);
        evaluator.maMoneyHeaps = Texs("maMoneyHeaps", 10, 60, 80);
        evaluator.mMoreCash = Tex("mMoreCash", 40, 80);
        evaluator.mMoneyBag = Tex("mMoneyBag", 24, 24);
        evaluator.mSkin = skin;
        // Each mayor stands on the terrain near the track: Poitiers at (1.6, 2.6) is 0.7 east of
        // Waypoint1 at (0.9, 2.6), Angouleme at (-1.4, -2.6) a similar distance from Waypoint5.
        evaluator.mMayorPoitiers = MakeMayor("MayorPoitiers", "#character.mayor_poitiers", OnGround(1.6f, 2.6f));
        evaluator.mMayorAngouleme = MakeMayor("MayorAngouleme", "#character.mayor_angouleme", OnGround(-1.4f, -2.6f));

        // Djinn, far from the landscape, seen by its own camera
        Djinn djinn = new GameObject("Djinn").AddComponent<Djinn>();
        // The model, thermos, sparkles and the djinn's own camera sit around x = 100, far from the
        // terrain; the camera is 5 units back along -z.
        djinn.mModel = Make("DjinnModel", new Vector3(100f, 0, 0));
        djinn.mModel.AddComponent<Animator>();
        // The thermos is on Unity's built-in "Default" layer, not one of the layers from Register.
        GameObject thermos = MakeBox("Thermos", new Vector3(102f, -1f, 0), new Vector3(0.6f, 0.8f, 0.6f), "Default");
        djinn.mThermosCollider = thermos.collider;
        GameObject djinnCamera = Make("DjinnCamera", new Vector3(100f, 0, -5f));
        djinn.mCamera = djinnCamera.AddComponent<Camera>();
        djinn.mSkin = skin;
        djinn.mSparkleParticles = Make("SparkleParticles", new Vector3(102f, 0, 0));
        djinn.mPivotCamera = moveCamera;
        djinn.mPivotCameraCliff = digCamera;
        foreach (string strField in new[] { "mIllustrationMouseLeft", "mIllustrationMouseLeft_iOS", "mIllustrationMouseWheel",
                                            "mIllustrationMouseWheel_iOS", "mIllustrationMouseRight", "mIllustrationMouseRight_iOS",
                                            "mIllustrationShift_PC", "mIllustrationShift_Mac", "mIllustrationShift_iOS",
                                            "mIllustrationCreateCut", "mIllustrationNeedCut", "mIllustrationEquilibratedCut" })
        {
            // Each name must be a public instance field of Djinn: GetField returns null otherwise
            // and SetValue on null then throws.
            typeof(Djinn).GetField(strField).SetValue(djinn, Tex(strField, 128, 128));
        }

        // Train: wheels along -z behind the train's origin; every second wheel carries a wagon looking at the wheel ahead
        Train train = new GameObject("Train").AddComponent<Train>();
        // Wheels sit at z 0, -0.15, -0.2 and -0.35; Wheel1 follows Wheel0 and Wheel3 follows
        // Wheel2, so the two wagons hang on Wheel1 and Wheel3.
        TrainWheel front = MakeWheel(train, "Wheel0", 0f, null);
        TrainWheel second = MakeWheel(train, "Wheel1", -0.15f, front);
        TrainWheel third = MakeWheel(train, "Wheel2", -0.2f, null);
        TrainWheel fourth = MakeWheel(train, "Wheel3", -0.35f, third);
        train.maWheels = new[] { front, second, third, fourth };
        // The tooltip point is a child of the front wheel, 0.1 above the origin.
        train.mTooltipPoint = Make("TooltipPoint", new Vector3(0, 0.1f, 0), front.transform);
        djinn.mTrain = train;

        // In-game interface values
        ingame.mPivotCameraMoveMode = moveCamera;
        ingame.mPivotCameraDigMode = digCamera;
        ingame.mDjinnCamera = djinn.mCamera;
        foreach (string strField in new[] { "mCursorDefault", "mCursorMove", "mCursorMove_focus", "mCursorTalk", "mCursorVertical",
                                            "mCursorVertical_focus", "mCursorHorizontal", "mCursorHorizontal_focus",
                                            "mIconTest", "mIconStopTest", "mIconCost", "mIconHideCost", "mIconQuit",
                                            "mShift_on", "mShift_off", "mtMoneySign", "mBlackVeil" })
        {
            // Same reflection rule as for the djinn: every name must be a public field of
            // IngameInterface, each getting a 32 x 32 texture.
            typeof(IngameInterface).GetField(strField).SetValue(ingame, Tex(strField, 32, 32));
        }
        ingame.mRailroad = railroad;
        ingame.maIcons = Texs("maIcons", 3, 48, 48);
        ingame.mSkin = skin;
        ingame.mRootLandscapeObjects = rootLandscapeObjects;
        // Two smileys for the moods that index them: Unhappy gives index 0, Happy index 1.
        ingame.maSmileysByMood = Texs("maSmileysByMood", 2, 32, 32);
        ingame.maBusyIconFrames = Texs("maBusyIconFrames", 4, 64, 64);
        // The same track material object is given to the railroad and the interface.
        ingame.mTrackMaterial = trackMaterial;
        ingame.mTrackDefaultColor = Color.white;
        ingame.mTrackFocusColor = Color.yellow;
    }
}
