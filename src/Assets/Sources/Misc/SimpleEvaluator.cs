/*
 * Tracks the cost and problem state of the track being built, and draws it as an in-game display:
 * fill and money symbols, warning lines and, during a test run, statistics with a score and grade.
 * Other code writes costs, generated fill and ride statistics through the properties, and reports
 * other problems through SetProblem. The setters recompute the fill symbol and the NoMoney flag,
 * and Update recomputes the city-connection flag. OnGUI reads this shared state on each GUI pass.
 * It is also the only place that refreshes the any-problem and blocking-problem summaries, so
 * those lag until it has run past its early returns.
 */
using UnityEngine;

public class SimpleEvaluator : Singleton<SimpleEvaluator> {

    /// <summary>
    /// Writing this field directly instead of through ConstructionCost leaves the NoMoney flag
    /// unchanged until one of the cost setters runs.
    /// </summary>
    public float mfConstructionCost; // Money cost of construction.
    /// <summary>
    /// Within this class it is set only by UpdateFillSymbolAndCost from maFillSymbolCosts, so it
    /// holds one of the values 0 to 4 listed there.
    /// </summary>
    public int miFillCosts; // Money cost for filling (or getting rid of) dug out ground.
    public float mfGeneratedFill; // Amount of fill generated at this moment (negative if fill is lacking).
    public float mfStructuresCost;

    /// <summary>
    /// Indexed by the threshold search result, which ranges from 0 to 8, so nine textures are
    /// needed, matching maFillSymbolCosts.
    /// </summary>
    public Texture2D[] maFillSymbols;
    private Texture2D mFillSymbol;

    /// <summary>
    /// Indexed 0 to 9 by the heap loop in OnGUI; index 9 is drawn for each full group of ten.
    /// </summary>
    public Texture2D[] maMoneyHeaps;
    public Texture2D mMoreCash;
    public Texture2D mMoneyBag;

    private float mfTotalRideTime;
    private float mfMaxSpeed;
    private float mfAverageSpeed;
    private float mfTrackLengthInKm;

    public Character mMayorAngouleme;
    public Character mMayorPoitiers;

    private bool mbIsThereAnyProblem;
    private bool mbIsThereAnyBlockingProblem;

    public GUISkin mSkin;
    
    private float FILL_COST_FACTOR = 0.1f;
    
    // Starting cash is 30 in story mode (see StoryModeStateManager).
    private int MAX_CASH = 30;
    /// <summary>
    /// Heaps are drawn for at most this cost; a higher total adds one mMoreCash icon after them.
    /// </summary>
    private int MAX_DISPLAYED_COST = 30;
    
    // Anything less that tresholds[i] gives symbol[i].
    // Corresponding costs are cost[i].
    private float[] maFillSymbolTresholds = { -14.0f, -10.0f, -6.0f, -2.0f, 2.0f, 6.0f, 10.0f, 14.0f };
    /// <summary>
    /// Has one more entry than the thresholds because a fill above the last threshold selects index
    /// 8; costs rise evenly on both sides of the middle index 4.
    /// </summary>
    private int[] maFillSymbolCosts = { 4, 3, 2, 1, 0, 1, 2, 3, 4 };

    /// <summary>
    /// Score needed to leave each grade: 0 stays Insufficient, 1 to 2999 is Poor, 3000 to 3999
    /// Medium, 4000 to 4999 Good, 5000 to 5999 VeryGood and 6000 or more Excellent; five entries
    /// suffice because the search stops at Excellent.
    /// </summary>
    public int[] maGradeTresholdsPoints = { 1, 3000, 4000, 5000, 6000 };
    
    private int MIN_FILL_INDEX = 2; // 2 is the index of the fill symbol with two dots.
    private int MAX_FILL_INDEX = 6; // 6 is the index of the fill symbol with six dots.

    /// <summary>
    /// Sized from the last member, StructuresWrong, so a member appended after it would fall
    /// outside this array; PROBLEM_TEXTS and BLOCKING_PROBLEMS are indexed the same way and hold
    /// thirteen entries each.
    /// </summary>
    private bool[] maIsProblem = new bool[(int)ProblemType.StructuresWrong + 1];
    
    /// <summary>
    /// Parallel to ProblemType; true entries (CrossesSea, SelfIntersection, SmallAngleRiver,
    /// SmallAngleRoad) set the blocking summary in OnGUI.
    /// </summary>
    private bool[] BLOCKING_PROBLEMS = { false, true, false, false, false, false, true, true, true, false, false, false, false };
    //^^^ WARNING: backup this list in StoryMode.cs when modifying it!
    
    private string[] PROBLEM_TEXTS = { 
        "#problem.forbidden",
        "#problem.yellow_submarine",
        "#problem.money",
        "#problem.excavation",
        "#problem.bank",
        "#problem.blue_circle",
        "#problem.self_intersection",
        "#problem.angle_river",
        "#problem.angle_road",
        "#problem.slope",
        "#problem.curve",
        "#problem.structures_undefined",
        "#problem.structures_wrong"
    };
        
    /// <summary>
    /// The integer values index maIsProblem, PROBLEM_TEXTS and BLOCKING_PROBLEMS, and they also fix
    /// the on-screen order of the warnings.
    /// </summary>
    public enum ProblemType {
        ForbiddenZone,
        CrossesSea,
        NoMoney,
        TooMuchFillProduced,
        TooMuchFillNeeded,
        DoesntConnectCities,
        SelfIntersection,
        SmallAngleRiver,
        SmallAngleRoad,
        SteepSlope,
        NarrowCurve,
        StructuresUndefined,
        StructuresWrong
    }
    
    /// <summary>
    /// OnGUI advances from Insufficient one step per threshold met, and the integer value forms the
    /// "#grade." localization key.
    /// </summary>
    public enum Grade {
        Insufficient,
        Poor,
        Medium,
        Good,
        VeryGood,
        Excellent
    }

    public float RideTime {
        get { return mfTotalRideTime; }
        set { mfTotalRideTime = value; }
    }

    public float MaxSpeed {
        get { return mfMaxSpeed; }
        set { mfMaxSpeed = value; }
    }

    public float AverageSpeed {
        get { return mfAverageSpeed; }
        set { mfAverageSpeed = value; }
    }

    public float TrackLength {
        get { return mfTrackLengthInKm; }
        set { mfTrackLengthInKm = value; }
    }
    
    /// <summary>
    /// Picks the fill symbol for the starting fill, so mFillSymbol is set before OnGUI draws it.
    /// </summary>
    void Start() {
        UpdateFillSymbolAndCost();
    }
    
    void Update() {
        // Re-evaluated every frame: the problem holds while either mayor is not near the track.
        SetProblem(ProblemType.DoesntConnectCities, ! mMayorAngouleme.IsNearTrack || ! mMayorPoitiers.IsNearTrack);
    }
    
    public void SetProblem(ProblemType type, bool bIsProblem) {
        maIsProblem[(int)type] = bIsProblem;
    }
    
    public bool IsProblem(ProblemType type) {
        return maIsProblem[(int)type];
    }

    public string GetProblemText(ProblemType type) {
        return Localized.Text(PROBLEM_TEXTS[(int)type], "blue");
    }
    
    /// <summary>
    /// Reflects the last OnGUI pass that got past its early returns, not the current contents of
    /// maIsProblem.
    /// </summary>
    public bool IsThereAnyProblem() {
        return mbIsThereAnyProblem;
    }

    public bool IsThereAnyBlockingProblem() {
        return mbIsThereAnyBlockingProblem;
    }
    
    void UpdateFillSymbolAndCost() {
        
        int i;
        // Stops at the first threshold not below the fill, so a fill equal to a threshold takes
        // that threshold's index; with no such threshold i ends at 8. Example: a fill of 3.0
        // passes -14 through 2 and stops at 6, giving i = 5 and a cost of 1.
        for (i = 0; i < maFillSymbolTresholds.Length && maFillSymbolTresholds[i] < mfGeneratedFill; i++);//loop until first treshold is reached
        
        mFillSymbol = maFillSymbols[i];
        miFillCosts = maFillSymbolCosts[i];
        
        // Indices 0 and 1 mean a fill at or below -10, and 7 and 8 mean a fill above 10; at most
        // one of the two fill problems is set at a time.
        if (i < MIN_FILL_INDEX) {
            SetProblem(ProblemType.TooMuchFillNeeded, true);
            SetProblem(ProblemType.TooMuchFillProduced, false);
        } else if (i <= MAX_FILL_INDEX) {
            SetProblem(ProblemType.TooMuchFillNeeded, false);
            SetProblem(ProblemType.TooMuchFillProduced, false);
        } else {
            SetProblem(ProblemType.TooMuchFillNeeded, false);
            SetProblem(ProblemType.TooMuchFillProduced, true);            
        }
    }    
    
    public float ConstructionCost {
        get { return mfConstructionCost; }
        set {
            mfConstructionCost = value;
            // Each cost setter rechecks the budget, so NoMoney follows the newest total.
            SetProblem(ProblemType.NoMoney, TotalCostsRounded > MAX_CASH);
        }
    }

    public int TotalCostsRounded {
        get {
            // Each part is rounded separately: 12.4 construction, fill cost 2 and 16.6 structures
            // give 12 + 2 + 17 = 31, which is above MAX_CASH of 30.
            return Mathf.RoundToInt(mfConstructionCost) + miFillCosts + Mathf.RoundToInt(mfStructuresCost);
        }
    }
    
    public float StructuresCost {
        get { return mfStructuresCost; }
        set {
            mfStructuresCost = value;
            SetProblem(ProblemType.NoMoney, TotalCostsRounded > MAX_CASH);
        }
    }
    
    public float GeneratedFill {
        get { return mfGeneratedFill; }
        set {
            mfGeneratedFill = value;
            // The fill cost must be refreshed before the budget check, because the total includes
            // miFillCosts.
            UpdateFillSymbolAndCost();
            SetProblem(ProblemType.NoMoney, TotalCostsRounded > MAX_CASH);
        }
    }
    
    void OnGUI() {
        GUI.depth = Globals.GUI_DEPTH_EVALUATOR;
        // Evaluator is not in use until there's more than one button available.
        if (Singleton<IngameInterface>.Instance.UnlockedButtons == 0) {
            // Returning here also skips the problem scan below, so the summary flags keep their
            // previous values.
            return;
        }
        
        // Draw the symbol of remaining fill (negative if deficitary).
        Rect fillRect = new Rect(5, 5, mFillSymbol.width, mFillSymbol.height);
        GUI.DrawTexture(fillRect, mFillSymbol);
        // The cost label is shown only when costs are displayed and the fill actually costs
        // something.
        if (Singleton<IngameInterface>.Instance.DisplayCosts && miFillCosts != 0) {
            GUIContent content = new GUIContent(" " + miFillCosts, mMoneyBag);
            GUI.Label(fillRect, content, mSkin.FindStyle("DigCost"));
        }
        
        if (Singleton<Djinn>.Instance.IsInTutorialIntroduction) {
            // During the tutorial introduction, only the fill symbol and its cost are shown.
            return;
        }
        
        // Draw the cash heaps representing the total cost for the track and sleepers.
        float xOffset = 10 + mFillSymbol.width;
        int iTotalCosts = TotalCostsRounded;

        // Draws one heap per started group of ten. A total of 23 gives i = 23, 13 and 3, drawing
        // heap 9, heap 9 and heap 2. A total of 0 draws nothing, and totals over 30 are capped at
        // three heaps.
        for (int i = Mathf.Min(MAX_DISPLAYED_COST, iTotalCosts); i > 0; i -= 10) {
            Texture2D heap = maMoneyHeaps[Mathf.Clamp(i - 1, 0, 9)];
            GUI.DrawTexture(new Rect(xOffset, 5, heap.width, heap.height), heap);
            xOffset += heap.width;
        }
        
        if (MAX_DISPLAYED_COST < iTotalCosts) {
            GUI.DrawTexture(new Rect(xOffset, 5, mMoreCash.width, mMoreCash.height), mMoreCash);
        }
        
        int iProblemCount = 0;
        // Rebuilt on each pass from the current flags; warnings are listed in enum order, one line
        // each.
        mbIsThereAnyBlockingProblem = false;
        for (int i = 0; i < maIsProblem.Length; i++) {
            if (maIsProblem[i]) {
                DisplayWarningWithBorder (iProblemCount, Localized.Text(PROBLEM_TEXTS[i], "blue"));
                iProblemCount++;
                GUILayout.Space(30);
                if (BLOCKING_PROBLEMS[i]) {
                    mbIsThereAnyBlockingProblem = true;
                }
            }
        }
        mbIsThereAnyProblem = (iProblemCount > 0);
        
        if (Singleton<IngameInterface>.Instance.IsTesting) {
            // The statistics area starts 10 pixels below the line where the next warning would go,
            // since warnings sit 30 pixels apart from y 100.
            GUILayout.BeginArea(new Rect(0, 110 + 30 * iProblemCount, Screen.width, Screen.height));
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(mSkin.FindStyle("AlphaBlack"));
            GUILayout.Label(Localized.Text("#evaluator.length", "blue") + " : " + Mathf.RoundToInt(mfTrackLengthInKm) + " " + Localized.Text("#unit.km", "blue"), mSkin.FindStyle("Info"));
            GUILayout.Label(Localized.Text("#evaluator.speed.max", "blue") + " : " + Mathf.RoundToInt(mfMaxSpeed) + " " + Localized.Text("#unit.km_h", "blue"), mSkin.FindStyle("Info"));
            GUILayout.Label(Localized.Text("#evaluator.speed.average", "blue") + " : " + Mathf.RoundToInt(mfAverageSpeed) + " " + Localized.Text("#unit.km_h", "blue"), mSkin.FindStyle("Info"));
            // The ride time is treated as minutes: 135 is shown as 2 h 15 min.
            int iRideTimeInMinutes = Mathf.RoundToInt(mfTotalRideTime);
            
            if (iRideTimeInMinutes >= 60) {
                GUILayout.Label(
                    Localized.Text("#evaluator.time", "blue") + " : "
                    + iRideTimeInMinutes / 60 + " " + Localized.Text("#unit.h", "blue") + " "
                    + iRideTimeInMinutes % 60 + " " + Localized.Text("#unit.min", "blue"), mSkin.FindStyle("Info")
                );
            } else {
                GUILayout.Label(
                    Localized.Text("#evaluator.time", "blue") + " : "
                    + iRideTimeInMinutes + " " + Localized.Text("#unit.min", "blue"), mSkin.FindStyle("Info")
                );
            }
            
            GUILayout.BeginHorizontal();
            GUILayout.Label(Localized.Text("#evaluator.costs", "blue") + " : " + iTotalCosts + " ", mSkin.FindStyle("Info"));
            GUILayout.Label(mMoneyBag, mSkin.FindStyle("Info"));
            GUILayout.EndHorizontal();
            
            int bonusScore = (mMayorAngouleme.IsNearTrack ? 1000 : 0) + (mMayorPoitiers.IsNearTrack ? 1000 : 0);
            // A logarithmic bonus for rides under 150: 75 gives floor(-ln(0.5) × 10000) = 6931,
            // exactly 150 gives 0, and longer rides also give 0 rather than a negative value.
            int rideTime = mfTotalRideTime > 150.0f? 0 : Mathf.FloorToInt(-Mathf.Log(mfTotalRideTime / 150.0f) * 10000.0f);
            int warnings = -iProblemCount * 1000;
            int structures = -Singleton<Architect>.Instance.EmptyStructures * 2000 - Singleton<Architect>.Instance.BadStructures * 2000;
            // Each unit of unspent cash below MAX_CASH adds 20 points; overspending adds nothing
            // rather than subtracting.
            int costs = 20 * Mathf.Max(0, MAX_CASH - iTotalCosts);
            // Clamped at 0, so a negative sum grades as Insufficient. Example: both mayors (2000)
            // + 6931 − one warning (1000) + a cost of 20 (200) gives 8131, which is Excellent.
            int score = Mathf.Max(0, bonusScore + rideTime + warnings + costs + structures);
            
            Grade grade = Grade.Insufficient;
            while (grade < Grade.Excellent && score >= maGradeTresholdsPoints[(int)grade]) {
                grade = grade + 1;
            }
            GUILayout.Label(Localized.Text("#evaluator.points", "blue") + " : " + score + " - " + Localized.Text("#grade." + (int) grade, "blue"), mSkin.FindStyle("InfoBig"));

            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();

            GUILayout.EndArea();
        }
    }
    
    private void DisplayWarningWithBorder(int iLine, string strText) {
        // Each warning line sits 30 pixels below the previous one, starting at y 100.
        Rect rect = new Rect(10.0f, 100.0f + 30.0f * iLine, 700.0f, 25.0f);
        // Eight white copies offset by 2 pixels in each direction form an outline, and the red
        // copy drawn last sits on top of them.
        DisplayWarningText(rect, strText, 2, 2, Color.white);
        DisplayWarningText(rect, strText, 2, -2, Color.white);
        DisplayWarningText(rect, strText, -2, 2, Color.white);
        DisplayWarningText(rect, strText, -2, -2, Color.white);
        DisplayWarningText(rect, strText, 0, 2, Color.white);
        DisplayWarningText(rect, strText, 0, -2, Color.white);
        DisplayWarningText(rect, strText, 2, 0, Color.white);
        DisplayWarningText(rect, strText, -2, 0, Color.white);
        DisplayWarningText(rect, strText, 0, 0, Color.red);
    }
    
    private void DisplayWarningText(Rect rect, string strText, int iOffsetX, int iOffsetY, Color textColor) {
        rect.x += iOffsetX;
        rect.y += iOffsetY;
        GUI.color = textColor;
        GUI.Label(rect, strText, mSkin.FindStyle("Warning"));
        // Resets the tint so later GUI calls are not drawn in the warning colours.
        GUI.color = Color.white;
    }
}
