/*
 * Builds one cross-section slice of a track at one point along a path, and later joins it to the
 * next slice with faces. The full constructor adds that slice's vertices to seven meshes shared
 * with other slices: track, mask, ghost, hideable slope, landscape strip, vertical cut and
 * deformation collider. It builds every vertex group whatever the type. A LinkTo overload is then
 * called on each consecutive pair of slices, and it picks which vertex groups become quads.
 * Linking also sets this slice's segment cost and generated fill. The lite constructor fills only
 * the ghost mesh.
 */
using UnityEngine;
public class CrossSection
{
	/// <summary>
	/// C1 and C4 sit this far below R1 and R2, scaled by fScale, giving the deck edge its depth.
	/// </summary>
	private const float BRIDGE_THICKNESS = 0.01f;
	private const float PILLAR_HALF_THICKNESS = 0.25f;
	/// <summary>
	/// The first pillar stands 20% of the way from C1 to C4, and the second at 1 - 0.2 = 80%.
	/// </summary>
	private const float PILLAR_POSITION = 0.2f;
	private const float GHOST_HALF_THICKNESS = 0.5f;
	private const float HEIGHT_LINE_HALF_THICKNESS = 0.3f;
	/// <summary>
	/// The vertical cut's bottom band runs from y = -1.55 (V6) up to -0.55 (V4 and V5). V texture
	/// coordinates use (y + 1.55) / 1, so V4 maps to v = 1.
	/// </summary>
	private const float UNDERGROUND_DEPTH = -1.55f;
	private const float MOLTEN_CORE_THICKNESS = 1f;
	/// <summary>
	/// Landscape UVs map world x and z into [0,1] around the origin. For example x = -5 gives u = 1
	/// and x = 5 gives u = 0.
	/// </summary>
	private const float LANDSCAPE_SIDE_LENGTH = 10f;
	private const float TUNNEL_HEIGHT = 0.12f;
	private const float DEFORMATION_COLLIDER_HALF_WIDTH = 0.1f;
	private const float DEFORMATION_COLLIDER_HALF_HEIGHT = 0.1f;
	/// <summary>
	/// These are the cost and fill coefficients used only by the ComputeCostAndFill methods near
	/// the end of the class.
	/// </summary>
	private const float BASE_COST_TUNNEL_SEGMENT = 0.3f;
	private const float BASE_COST_GROUND_SEGMENT = 0.02f;
	private const float BASE_COST_VIADUCT_SEGMENT = 0.05f;
	private const float VIADUCT_CITY_FACTOR = 2f;
	private const float BRIDGE_ELEVATION_COST_FACTOR = 0.05f;
	private const float GROUND_ELEVATION_COST_FACTOR = 0.02f;
	private const float FILL_QUANTITY_TUNNEL = 0.1f;
	private const float FILL_FACTOR_GROUND = 20f;
	/// <summary>
	/// This is the type fixed at construction. The bool LinkTo overload compares it with next.mType
	/// to choose the transition geometry.
	/// </summary>
	public CrossSectionType mType;
	/// <summary>
	/// R1 and R2 are the left and right rail-edge vertices on the track mesh. Every track-type link
	/// joins them into the running surface.
	/// </summary>
	public Vertex R1;
	public Vertex R2;
	public Vertex S1;
	public Vertex S2;
	public Vertex S3;
	public Vertex S4;
	public Vertex S11;
	public Vertex S12;
	public Vertex S13;
	public Vertex S14;
	public Vertex H1;
	public Vertex H2;
	public Vertex H11;
	public Vertex H12;
	public Vertex H13;
	public Vertex C1;
	public Vertex C2;
	public Vertex C3;
	public Vertex C4;
	public Vertex P1;
	public Vertex P2;
	public Vertex P3;
	public Vertex P4;
	public Vertex P5;
	public Vertex P6;
	public Vertex P7;
	public Vertex P8;
	public Vertex Q1;
	public Vertex Q2;
	public Vertex Q3;
	public Vertex Q4;
	public Vertex Q5;
	public Vertex Q6;
	public Vertex Q7;
	public Vertex Q8;
	public Vertex T1;
	public Vertex T2;
	public Vertex T3;
	public Vertex T4;
	public Vertex T5;
	public Vertex T6;
	public Vertex M1;
	public Vertex M2;
	public Vertex M3;
	public Vertex G1;
	public Vertex G2;
	public Vertex G3;
	public Vertex G4;
	public Vertex L1;
	public Vertex L2;
	public Vertex V1;
	public Vertex V2;
	public Vertex V3;
	public Vertex V4;
	public Vertex V5;
	public Vertex V6;
	public Vertex D1;
	public Vertex D2;
	public Vertex D3;
	public Vertex D4;
	/// <summary>
	/// These meshes are shared with the other slices. The slice only appends vertices and faces to
	/// them.
	/// </summary>
	private CustomMesh mCustomMeshTrack;
	private CustomMesh mCustomMeshMask;
	private CustomMesh mCustomMeshGhost;
	private CustomMesh mCustomMeshHideableSlope;
	private CustomMesh mCustomMeshLandscapeStrip;
	private CustomMesh mCustomMeshVerticalCut;
	private CustomMesh mCustomMeshDeformationCollider;
	/// <summary>
	/// Signed height above the terrain, which sets the slope spread d and the cost and fill
	/// formulas.
	/// </summary>
	private float mfElevationOverTerrain;
	private float mfElevationOverMSN;
	private float mfCost;
	private float mfGeneratedFill;
	/// <summary>
	/// Set only by the lite constructor. It stops SetColor and switches MakeGhostTrack to the
	/// every-other-slice pattern.
	/// </summary>
	private bool mbCrossSectionLite;
	/// <summary>
	/// Position of the slice along the track. Its parity and its value mod 10 choose pillar
	/// placement, ghost dashes and UV offsets.
	/// </summary>
	private int miIndex;
	/// <summary>
	/// The vGroundCenter argument supplies x and z, while y is replaced by fElevationOverMSN +
	/// Railroad.MSL. vRight is the half-width vector and fScale scales every width.
	/// </summary>
	public CrossSection(CrossSectionType type, CustomMesh customMeshTrack, CustomMesh customMeshMask, CustomMesh customMeshGhost, CustomMesh customMeshHideableSlope, CustomMesh customMeshLandscapeTrackStrip, CustomMesh customMeshVerticalCut, CustomMesh customMeshDeformationCollider, Vector3 vGroundCenter, float fElevationOverTerrain, float fElevationOverMSN, Vector3 vForward, Vector3 vRight, int iIndex, float fScale = 1f)
	{
		mType = type;
		mbCrossSectionLite = false;
		mCustomMeshTrack = customMeshTrack;
		mCustomMeshMask = customMeshMask;
		mCustomMeshGhost = customMeshGhost;
		mCustomMeshHideableSlope = customMeshHideableSlope;
		mCustomMeshLandscapeStrip = customMeshLandscapeTrackStrip;
		mCustomMeshVerticalCut = customMeshVerticalCut;
		mCustomMeshDeformationCollider = customMeshDeformationCollider;
		mfElevationOverTerrain = fElevationOverTerrain;
		Vector3 position = vGroundCenter;
		position.y = fElevationOverMSN + Railroad.MSL;
		mfElevationOverMSN = fElevationOverMSN;
		miIndex = iIndex;
		// The vertical ghost fin gets the same length as vRight, so the ghost cross is symmetric.
		Vector3 up = Vector3.up * vRight.magnitude;
		R1 = customMeshTrack.AddVertex(position - vRight * fScale);
		R2 = customMeshTrack.AddVertex(position + vRight * fScale);
		// U advances 0.1 per slice, so the rail texture repeats every 10 slices.
		R1.SetUV(iIndex * 0.1f, 0.75f);
		R2.SetUV(iIndex * 0.1f, 1f);
		// Slope spread grows with distance from the terrain. For example, an elevation of -0.2
		// gives d = 2, so S1 starts 2·|vRight|·fScale outside R1 before it is glued to the ground.
		float d = Mathf.Abs(fElevationOverTerrain) * 10f;
		// For a dam, both slope feet drop straight below the rails. Otherwise only the left foot
		// S1 is pushed out by d.
		if (mType == CrossSectionType.Dam)
		{
			S1 = customMeshTrack.AddVertex(Gravity.GlueToGround(R1.mvPos));
			S2 = customMeshTrack.AddVertex(R1);
			S3 = customMeshTrack.AddVertex(R2);
			S4 = customMeshTrack.AddVertex(Gravity.GlueToGround(R2.mvPos));
		}
		else
		{
			S1 = customMeshTrack.AddVertex(Gravity.GlueToGround(R1.mvPos - d * vRight * fScale));
			S2 = customMeshTrack.AddVertex(R1);
			S3 = customMeshTrack.AddVertex(R2);
			S4 = customMeshTrack.AddVertex(Gravity.GlueToGround(R2.mvPos));
		}
		// The texture band depends on whether the ground foot is below the rail (0.75/0.625) or
		// above it (0.625/0.5). The same test is repeated for the right side.
		if (S1.mvPos.y < S2.mvPos.y)
		{
			S1.SetUV(iIndex, 0.75f);
			S2.SetUV(iIndex, 0.625f);
		}
		else
		{
			S1.SetUV(iIndex, 0.625f);
			S2.SetUV(iIndex, 0.5f);
		}
		if (S4.mvPos.y < S3.mvPos.y)
		{
			S3.SetUV(iIndex, 0.75f);
			S4.SetUV(iIndex, 0.625f);
		}
		else
		{
			S3.SetUV(iIndex, 0.625f);
			S4.SetUV(iIndex, 0.5f);
		}
		// This is a second set of S vertices carrying the same UVs. Only MakeDamEnd uses it, to
		// close the dam's end face.
		S11 = customMeshTrack.AddVertex(S1);
		S12 = customMeshTrack.AddVertex(S2);
		S13 = customMeshTrack.AddVertex(S3);
		S14 = customMeshTrack.AddVertex(S4);
		S11.SetUV(S1.mvUV.x, S1.mvUV.y);
		S12.SetUV(S2.mvUV.x, S2.mvUV.y);
		S13.SetUV(S3.mvUV.x, S3.mvUV.y);
		S14.SetUV(S4.mvUV.x, S4.mvUV.y);
		// H1 and H2 form the right-hand slope on the hideable mesh. Off a dam, H2 is the outer
		// foot at R2 + d·vRight, mirroring S1.
		if (mType == CrossSectionType.Dam)
		{
			H1 = customMeshHideableSlope.AddVertex(S3);
			H2 = customMeshHideableSlope.AddVertex(S4);
		}
		else
		{
			H1 = customMeshHideableSlope.AddVertex(S3);
			H2 = customMeshHideableSlope.AddVertex(Gravity.GlueToGround(R2.mvPos + d * vRight * fScale));
		}
		H1.SetUV(S3.mvUV.x, S3.mvUV.y);
		H2.SetUV(S4.mvUV.x, S4.mvUV.y);
		// H11, H12 and H13 form the hideable-slope end triangle that MakeDamEnd builds, with its
		// own fixed UVs.
		H11 = customMeshHideableSlope.AddVertex(H1);
		H12 = customMeshHideableSlope.AddVertex(H2);
		H13 = customMeshHideableSlope.AddVertex(S4);
		H11.SetUV(0f, 0.5f);
		H12.SetUV(1f, 0.5f);
		H13.SetUV(1f, 0.75f);
		// C1 to C4 are the deck's two side faces, each running from a rail edge down by
		// BRIDGE_THICKNESS.
		C1 = customMeshTrack.AddVertex(R1.mvPos - BRIDGE_THICKNESS * fScale * Vector3.up);
		C2 = customMeshTrack.AddVertex(R1);
		C3 = customMeshTrack.AddVertex(R2);
		C4 = customMeshTrack.AddVertex(R2.mvPos - BRIDGE_THICKNESS * fScale * Vector3.up);
		C1.SetUV(iIndex, 0.375f);
		C2.SetUV(iIndex, 0.5f);
		C3.SetUV(iIndex, 0.5f);
		C4.SetUV(iIndex, 0.375f);
		// Each pillar base is the ground point under its top, sunk slightly: 0.01 for the P pillar
		// and 0.1 for the Q pillar.
		Vector3 vPillarTop = Vector3.Lerp(C1.mvPos, C4.mvPos, PILLAR_POSITION);
		Vector3 vPillarBase = Gravity.GlueToGround(vPillarTop) - 0.01f * Vector3.up;
		// The eight vertices form a square prism of half-side PILLAR_HALF_THICKNESS·fScale.
		// Odd-numbered vertices are at the base and even-numbered ones at the top, going round the
		// corners -R-F, -R+F, +R+F, +R-F.
		P1 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (-vRight - vForward));
		P2 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (-vRight - vForward));
		P3 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (-vRight + vForward));
		P4 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (-vRight + vForward));
		P5 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (vRight + vForward));
		P6 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (vRight + vForward));
		P7 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (vRight - vForward));
		P8 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (vRight - vForward));
		P1.SetUV(0f, 0.375f);
		P2.SetUV(0f, 0.5f);
		P3.SetUV(0.25f, 0.375f);
		P4.SetUV(0.25f, 0.5f);
		P5.SetUV(0f, 0.375f);
		P6.SetUV(0f, 0.5f);
		P7.SetUV(0.25f, 0.375f);
		P8.SetUV(0.25f, 0.5f);
		vPillarTop = Vector3.Lerp(C1.mvPos, C4.mvPos, 1f - PILLAR_POSITION);
		vPillarBase = Gravity.GlueToGround(vPillarTop) - 0.1f * Vector3.up;
		Q1 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (-vRight - vForward));
		Q2 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (-vRight - vForward));
		Q3 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (-vRight + vForward));
		Q4 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (-vRight + vForward));
		Q5 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (vRight + vForward));
		Q6 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (vRight + vForward));
		Q7 = customMeshTrack.AddVertex(vPillarBase + PILLAR_HALF_THICKNESS * fScale * (vRight - vForward));
		Q8 = customMeshTrack.AddVertex(vPillarTop + PILLAR_HALF_THICKNESS * fScale * (vRight - vForward));
		Q1.SetUV(0f, 0.375f);
		Q2.SetUV(0f, 0.5f);
		Q3.SetUV(0.25f, 0.375f);
		Q4.SetUV(0.25f, 0.5f);
		Q5.SetUV(0f, 0.375f);
		Q6.SetUV(0f, 0.5f);
		Q7.SetUV(0.25f, 0.375f);
		Q8.SetUV(0.25f, 0.5f);
		// T1 and T4 lie on the ground under the rails and T2 and T3 at rail height, forming the
		// portal quad. T5 and T6 repeat T1 and T2 with a U of 0.51 or 0.99 by index parity, for
		// the strip LinkInTunnel builds.
		T1 = customMeshTrack.AddVertex(Gravity.GlueToGround(R1.mvPos));
		T2 = customMeshTrack.AddVertex(S2);
		T3 = customMeshTrack.AddVertex(S3);
		T4 = customMeshTrack.AddVertex(Gravity.GlueToGround(R2.mvPos));
		T5 = customMeshTrack.AddVertex(T1);
		T6 = customMeshTrack.AddVertex(T2);
		T1.SetUV(0f, 0.25f);
		T2.SetUV(0f, 0f);
		T3.SetUV(0.5f, 0f);
		T4.SetUV(0.5f, 0.25f);
		T5.SetUV(0.51f + (iIndex % 2) * 0.48f, 0.25f);
		T6.SetUV(0.51f + (iIndex % 2) * 0.48f, 0f);
		// The mask is a three-vertex profile with a raised middle. A dam spans from ground under
		// R1 to ground under R2, while other types span out to the slope feet S1 and H2.
		if (mType == CrossSectionType.Dam)
		{
			M1 = customMeshMask.AddVertex(T1);
			M2 = customMeshMask.AddVertex(Vector3.Lerp(S1.mvPos, S4.mvPos, 0.5f) + 0.01f * Vector3.up);
			M3 = customMeshMask.AddVertex(T4);
		}
		else
		{
			M1 = customMeshMask.AddVertex(S1);
			M2 = customMeshMask.AddVertex(Vector3.Lerp(S1.mvPos, S4.mvPos, 0.5f) + 0.03f * Vector3.up);
			M3 = customMeshMask.AddVertex(H2);
		}
		// The ghost is a cross, with G1–G2 horizontal and G3–G4 vertical. U flips between 0 and 1
		// on alternate slices, so the texture mirrors from one segment to the next.
		G1 = customMeshGhost.AddVertex(position - vRight * fScale * GHOST_HALF_THICKNESS);
		G2 = customMeshGhost.AddVertex(position + vRight * fScale * GHOST_HALF_THICKNESS);
		G1.SetUV(iIndex % 2, 0f);
		G2.SetUV(iIndex % 2, 1f);
		G3 = customMeshGhost.AddVertex(position - up * fScale * GHOST_HALF_THICKNESS);
		G4 = customMeshGhost.AddVertex(position + up * fScale * GHOST_HALF_THICKNESS);
		G3.SetUV(iIndex % 2, 0f);
		G4.SetUV(iIndex % 2, 1f);
		// The left landscape edge reaches 1.1 half-widths out, the right edge only 1.0.
		L1 = customMeshLandscapeTrackStrip.AddVertex(Gravity.GlueToGround(vGroundCenter - vRight * fScale * 1.1f));
		L2 = customMeshLandscapeTrackStrip.AddVertex(Gravity.GlueToGround(vGroundCenter + vRight * fScale));
		L1.SetUV(0.5f - L1.mvPos.x / LANDSCAPE_SIDE_LENGTH, 0.5f - L1.mvPos.z / LANDSCAPE_SIDE_LENGTH);
		L2.SetUV(0.5f - L2.mvPos.x / LANDSCAPE_SIDE_LENGTH, 0.5f - L2.mvPos.z / LANDSCAPE_SIDE_LENGTH);
		// The right-side vertical cut runs from the ground (V1) down to the core top (V4). V5
		// duplicates V4 for the core band, which ends at V6. V2 sits TUNNEL_HEIGHT above the rail
		// and V3 at the rail, for tunnel and trench cuts.
		V1 = customMeshVerticalCut.AddVertex(L2);
		V2 = customMeshVerticalCut.AddVertex(R2.mvPos + Vector3.up * TUNNEL_HEIGHT);
		V3 = customMeshVerticalCut.AddVertex(R2);
		V4 = customMeshVerticalCut.AddVertex(new Vector3(G2.mvPos.x, UNDERGROUND_DEPTH + MOLTEN_CORE_THICKNESS, G2.mvPos.z));
		V5 = customMeshVerticalCut.AddVertex(V4);
		V6 = customMeshVerticalCut.AddVertex(new Vector3(G2.mvPos.x, UNDERGROUND_DEPTH, G2.mvPos.z));
		// For example, a vertex at y = 0 gets v = (0 + 1.55) / 1 = 1.55.
		V1.SetUV(0.2f, (V1.mvPos.y - UNDERGROUND_DEPTH) / MOLTEN_CORE_THICKNESS);
		V2.SetUV(0.2f, (V2.mvPos.y - UNDERGROUND_DEPTH) / MOLTEN_CORE_THICKNESS);
		V3.SetUV(0.2f, (V3.mvPos.y - UNDERGROUND_DEPTH) / MOLTEN_CORE_THICKNESS);
		V4.SetUV(0.2f, (V4.mvPos.y - UNDERGROUND_DEPTH) / MOLTEN_CORE_THICKNESS);
		V5.SetUV(0.7f, 0.95f);
		V6.SetUV(0.7f, 0.05f);
		// The collider cross is built along world up and world x (Vector3.right), not along
		// vRight.
		D1 = customMeshDeformationCollider.AddVertex(position + Vector3.up * DEFORMATION_COLLIDER_HALF_HEIGHT);
		D2 = customMeshDeformationCollider.AddVertex(position - Vector3.up * DEFORMATION_COLLIDER_HALF_HEIGHT);
		D3 = customMeshDeformationCollider.AddVertex(position - Vector3.right * DEFORMATION_COLLIDER_HALF_WIDTH);
		D4 = customMeshDeformationCollider.AddVertex(position + Vector3.right * DEFORMATION_COLLIDER_HALF_WIDTH);
	}

	/// <summary>
	/// Builds only the four ghost vertices, with no fScale and no UVs. Only MakeGhostTrack can link
	/// such a slice.
	/// </summary>
	public CrossSection(CrossSectionType type, CustomMesh customMeshGhost, Vector3 vGroundCenter, float fElevationOverTerrain, float fElevationOverMSN, Vector3 vForward, Vector3 vRight, int iIndex)
	{
		mType = type;
		mbCrossSectionLite = true;
		mCustomMeshGhost = customMeshGhost;
		mfElevationOverTerrain = fElevationOverTerrain;
		Vector3 position = vGroundCenter;
		position.y = fElevationOverMSN + Railroad.MSL;
		mfElevationOverMSN = fElevationOverMSN;
		miIndex = iIndex;
		Vector3 up = Vector3.up * vRight.magnitude;
		G1 = customMeshGhost.AddVertex(position - vRight * GHOST_HALF_THICKNESS);
		G2 = customMeshGhost.AddVertex(position + vRight * GHOST_HALF_THICKNESS);
		G3 = customMeshGhost.AddVertex(position - up * GHOST_HALF_THICKNESS);
		G4 = customMeshGhost.AddVertex(position + up * GHOST_HALF_THICKNESS);
	}

	/// <summary>
	/// Lite slices are skipped. Only the rail and horizontal ghost vertices are tinted.
	/// </summary>
	public void SetColor(Color color)
	{
		if (!mbCrossSectionLite)
		{
			R1.mColor = color;
			R2.mColor = color;
			G1.mColor = color;
			G2.mColor = color;
		}
	}

	/// <summary>
	/// Ignores both slices' stored types and links as forceType. Pillars go on even indices for
	/// Viaduct and on every slice for ViaductDense. Invalid and OnlyCut leave cost and fill as they
	/// were.
	/// </summary>
	public void LinkTo(CrossSection next, CrossSectionType forceType)
	{
		switch (forceType)
		{
		case CrossSectionType.Dam:
			LinkOnDam(next);
			ComputeCostAndFillForGroundSegment();
			break;
		case CrossSectionType.Trench:
			LinkInTrench(next);
			ComputeCostAndFillForGroundSegment();
			break;
		case CrossSectionType.Tunnel:
			LinkInTunnel(next);
			ComputeCostAndFillForTunnelSegment();
			break;
		case CrossSectionType.Viaduct:
			LinkOnViaduct(next);
			if (miIndex % 2 == 0)
			{
				MakePillars();
			}
			ComputeCostAndFillForViaductSegment();
			break;
		case CrossSectionType.ViaductDense:
			LinkOnViaduct(next);
			MakePillars();
			ComputeCostAndFillForViaductDenseSegment();
			break;
		case CrossSectionType.Invalid:
			LinkInvalid(next);
			break;
		case CrossSectionType.OnlyCut:
			LinkCut(next);
			break;
		}
	}

	public void LinkAsGhostTo(CrossSection next)
	{
		MakeGhostTrack(next);
	}

	/// <summary>
	/// Picks the geometry from the transition mType → next.mType. bForceDefaultTrackCost swaps
	/// viaduct or tunnel pricing for ground pricing in most branches, but Viaduct→Tunnel always
	/// uses ground pricing. A pair without a case, such as one involving OnlyCut, adds nothing.
	/// </summary>
	public void LinkTo(CrossSection next, bool bForceDefaultTrackCost)
	{
		switch (mType)
		{
		case CrossSectionType.Dam:
			switch (next.mType)
			{
			case CrossSectionType.Dam:
				LinkOnDam(next);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Trench:
				LinkDamToTrench(next);
				ComputeCostAndFillForGroundSegment();
				break;
			// Leaving a dam for a viaduct closes the dam at this slice, passing true as the end
			// face's flag.
			case CrossSectionType.Viaduct:
			case CrossSectionType.ViaductDense:
				LinkOnViaduct(next);
				MakeDamEnd(bDamStarts: false);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForViaductSegment();
				}
				break;
			// Entering a tunnel builds the portal on the next slice with bExit true. Leaving a
			// tunnel builds it on this slice with bExit false.
			case CrossSectionType.Tunnel:
				LinkInTrench(next, bThisIsTunnel: false, bNextIsTunnel: true);
				next.MakeTunnelEntry(bExit: true);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForTunnelSegment();
				}
				break;
			case CrossSectionType.Invalid:
				LinkInvalid(next);
				break;
			}
			break;
		case CrossSectionType.Trench:
			switch (next.mType)
			{
			case CrossSectionType.Dam:
				LinkTrenchToDam(next);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Trench:
				LinkInTrench(next);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Viaduct:
			case CrossSectionType.ViaductDense:
				LinkOnViaduct(next);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForViaductSegment();
				}
				break;
			case CrossSectionType.Tunnel:
				LinkInTrench(next, bThisIsTunnel: false, bNextIsTunnel: true);
				next.MakeTunnelEntry(bExit: true);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForTunnelSegment();
				}
				break;
			case CrossSectionType.Invalid:
				LinkInvalid(next);
				break;
			}
			break;
		case CrossSectionType.Viaduct:
		case CrossSectionType.ViaductDense:
			switch (next.mType)
			{
			case CrossSectionType.Dam:
				LinkOnViaduct(next);
				// Arriving at a dam closes it at the next slice, passing false as the flag.
				next.MakeDamEnd(bDamStarts: true);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForViaductSegment();
				}
				break;
			case CrossSectionType.Trench:
				LinkOnViaduct(next);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForViaductSegment();
				}
				break;
			case CrossSectionType.Viaduct:
			case CrossSectionType.ViaductDense:
				LinkOnViaduct(next);
				// Pillars go under every slice only when both ends are dense. Otherwise they go on
				// even indices only, as for a plain viaduct.
				if (mType == CrossSectionType.ViaductDense && next.mType == CrossSectionType.ViaductDense)
				{
					MakePillars();
					ComputeCostAndFillForViaductDenseSegment();
				}
				else
				{
					if (miIndex % 2 == 0)
					{
						MakePillars();
					}
					if (bForceDefaultTrackCost)
					{
						ComputeCostAndFillForGroundSegment();
					}
					else
					{
						ComputeCostAndFillForViaductSegment();
					}
				}
				break;
			case CrossSectionType.Tunnel:
				LinkInTrench(next, bThisIsTunnel: false, bNextIsTunnel: true);
				next.MakeTunnelEntry(bExit: true);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Invalid:
				LinkInvalid(next);
				break;
			}
			break;
		case CrossSectionType.Tunnel:
			switch (next.mType)
			{
			case CrossSectionType.Dam:
				LinkInTrench(next, bThisIsTunnel: true);
				MakeTunnelEntry(bExit: false);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Trench:
				LinkInTrench(next, bThisIsTunnel: true);
				MakeTunnelEntry(bExit: false);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Viaduct:
			case CrossSectionType.ViaductDense:
				LinkInTrench(next, bThisIsTunnel: true);
				MakeTunnelEntry(bExit: false);
				ComputeCostAndFillForGroundSegment();
				break;
			case CrossSectionType.Tunnel:
				LinkInTunnel(next);
				// A tunnel-to-tunnel segment also draws the ghost track over the tunnel.
				MakeGhostTrack(next);
				if (bForceDefaultTrackCost)
				{
					ComputeCostAndFillForGroundSegment();
				}
				else
				{
					ComputeCostAndFillForTunnelSegment();
				}
				break;
			case CrossSectionType.Invalid:
				LinkInvalid(next);
				break;
			}
			break;
		case CrossSectionType.Invalid:
			LinkInvalid(next);
			break;
		}
	}

	/// <summary>
	/// On a dam, both slopes go into the track mesh and the right slope also goes into the hideable
	/// mesh. The cut runs from the ground down.
	/// </summary>
	private void LinkOnDam(CrossSection next)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshTrack.AddQuadrangle(S1, next.S1, next.S2, S2);
		mCustomMeshTrack.AddQuadrangle(S3, next.S3, next.S4, S4);
		mCustomMeshHideableSlope.AddQuadrangle(H1, next.H1, next.H2, H2);
		mCustomMeshMask.AddQuadrangle(M1, next.M1, next.M2, M2);
		mCustomMeshMask.AddQuadrangle(M2, next.M2, next.M3, M3);
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V1, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	private void LinkCut(CrossSection next)
	{
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V1, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// Only the left slope S1–S2 goes into the track mesh, and the right slope exists only in the
	/// hideable mesh. The cut starts at rail level (V3) instead of the ground.
	/// </summary>
	private void LinkInTrench(CrossSection next, bool bThisIsTunnel = false, bool bNextIsTunnel = false)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshTrack.AddQuadrangle(S1, next.S1, next.S2, S2);
		mCustomMeshHideableSlope.AddQuadrangle(H1, next.H1, next.H2, H2);
		mCustomMeshMask.AddQuadrangle(M1, next.M1, next.M2, M2);
		mCustomMeshMask.AddQuadrangle(M2, next.M2, next.M3, M3);
		mCustomMeshVerticalCut.AddQuadrangle(V3, next.V3, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// The dam side's right slope fans from this slice's S3 as a triangle. The cut joins this
	/// slice's rail-level V3 to the dam's ground-level V1.
	/// </summary>
	private void LinkTrenchToDam(CrossSection next)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshTrack.AddQuadrangle(S1, next.S1, next.S2, S2);
		mCustomMeshTrack.AddTriangle(S3, next.S3, next.S4);
		mCustomMeshHideableSlope.AddTriangle(H1, next.H1, next.H2);
		mCustomMeshMask.AddQuadrangle(M1, next.M1, next.M2, M2);
		mCustomMeshMask.AddQuadrangle(M2, next.M2, next.M3, M3);
		mCustomMeshVerticalCut.AddQuadrangle(V3, next.V1, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// This mirrors LinkTrenchToDam: the triangle fans from this slice's S4, and the cut joins this
	/// slice's V1 to the next slice's V3.
	/// </summary>
	private void LinkDamToTrench(CrossSection next)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshTrack.AddQuadrangle(S1, next.S1, next.S2, S2);
		mCustomMeshTrack.AddTriangle(S3, next.S3, S4);
		mCustomMeshHideableSlope.AddTriangle(H1, next.H1, next.H2);
		mCustomMeshMask.AddQuadrangle(M1, next.M1, next.M2, M2);
		mCustomMeshMask.AddQuadrangle(M2, next.M2, next.M3, M3);
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V3, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// Builds the deck top and its two side faces, lays the landscape strip underneath, and cuts
	/// from the ground down.
	/// </summary>
	private void LinkOnViaduct(CrossSection next)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshTrack.AddQuadrangle(C1, next.C1, next.C2, C2);
		mCustomMeshTrack.AddQuadrangle(C3, next.C3, next.C4, C4);
		mCustomMeshLandscapeStrip.AddQuadrangle(L1, next.L1, next.L2, L2);
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V1, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// Builds four side quads for each prism, with no top or bottom cap.
	/// </summary>
	private void MakePillars()
	{
		mCustomMeshTrack.AddQuadrangle(P2, P1, P3, P4);
		mCustomMeshTrack.AddQuadrangle(P4, P3, P5, P6);
		mCustomMeshTrack.AddQuadrangle(P6, P5, P7, P8);
		mCustomMeshTrack.AddQuadrangle(P8, P7, P1, P2);
		mCustomMeshTrack.AddQuadrangle(Q2, Q1, Q3, Q4);
		mCustomMeshTrack.AddQuadrangle(Q4, Q3, Q5, Q6);
		mCustomMeshTrack.AddQuadrangle(Q6, Q5, Q7, Q8);
		mCustomMeshTrack.AddQuadrangle(Q8, Q7, Q1, Q2);
	}

	/// <summary>
	/// The cut covers the ground down to TUNNEL_HEIGHT above the rail, then the rail down to the
	/// core. This leaves a gap between V2 and V3 that forms the tunnel opening.
	/// </summary>
	private void LinkInTunnel(CrossSection next)
	{
		mCustomMeshTrack.AddQuadrangle(R1, next.R1, next.R2, R2);
		mCustomMeshLandscapeStrip.AddQuadrangle(L1, next.L1, next.L2, L2);
		mCustomMeshTrack.AddQuadrangle(T5, next.T5, next.T6, T6);
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V1, next.V2, V2);
		mCustomMeshVerticalCut.AddQuadrangle(V3, next.V3, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	private void LinkInvalid(CrossSection next)
	{
		MakeGhostTrack(next);
		mCustomMeshLandscapeStrip.AddQuadrangle(L1, next.L1, next.L2, L2);
		mCustomMeshVerticalCut.AddQuadrangle(V1, next.V1, next.V4, V4);
		mCustomMeshVerticalCut.AddQuadrangle(V5, next.V5, next.V6, V6);
	}

	/// <summary>
	/// Passes bExit as the extra flag, so the entry and exit portals differ only in that flag.
	/// </summary>
	private void MakeTunnelEntry(bool bExit)
	{
		mCustomMeshTrack.AddQuadrangle(T1, T2, T3, T4, bExit);
	}

	/// <summary>
	/// The flag is the inverse of bDamStarts, for both the track end quad and the hideable end
	/// triangle.
	/// </summary>
	private void MakeDamEnd(bool bDamStarts)
	{
		mCustomMeshTrack.AddQuadrangle(S11, S12, S13, S14, !bDamStarts);
		mCustomMeshHideableSlope.AddTriangle(H11, H12, H13, !bDamStarts);
	}

	/// <summary>
	/// Lite slices draw only on odd indices, which dashes every other segment. Full slices draw
	/// when index mod 10 is 0 to 5, so 6 segments in every 10. The vertical fin is added in both
	/// vertex orders so it has a face on each side.
	/// </summary>
	private void MakeGhostTrack(CrossSection next)
	{
		if (mbCrossSectionLite)
		{
			if (miIndex % 2 == 1)
			{
				mCustomMeshGhost.AddQuadrangle(G1, next.G1, next.G2, G2);
				mCustomMeshGhost.AddQuadrangle(G3, next.G3, next.G4, G4);
				mCustomMeshGhost.AddQuadrangle(G4, next.G4, next.G3, G3);
			}
		}
		else if (miIndex % 10 <= 5)
		{
			mCustomMeshGhost.AddQuadrangle(G1, next.G1, next.G2, G2);
			mCustomMeshGhost.AddQuadrangle(G3, next.G3, next.G4, G4);
			mCustomMeshGhost.AddQuadrangle(G4, next.G4, next.G3, G3);
		}
	}

	/// <summary>
	/// The vertical quad is added in both orders, the horizontal one only once.
	/// </summary>
	public void LinkDeformationColliderTo(CrossSection next)
	{
		mCustomMeshDeformationCollider.AddQuadrangle(D1, next.D1, next.D2, D2);
		mCustomMeshDeformationCollider.AddQuadrangle(D2, next.D2, next.D1, D1);
		mCustomMeshDeformationCollider.AddQuadrangle(D4, next.D4, next.D3, D3);
	}

	/// <summary>
	/// A tunnel segment has a flat cost of 0.3 and yields 0.1 fill, whatever the elevation.
	/// </summary>
	private void ComputeCostAndFillForTunnelSegment()
	{
		mfCost = BASE_COST_TUNNEL_SEGMENT;
		mfGeneratedFill = FILL_QUANTITY_TUNNEL;
	}

	/// <summary>
	/// For example, with e = 0.5 the cost is 0.02 + 0.25·0.02 = 0.025 and the fill is -5, consumed
	/// by the dam. With e = -0.5 (a trench) the cost is the same and the fill is +5.
	/// </summary>
	private void ComputeCostAndFillForGroundSegment()
	{
		mfCost = BASE_COST_GROUND_SEGMENT + mfElevationOverTerrain * mfElevationOverTerrain * GROUND_ELEVATION_COST_FACTOR;
		mfGeneratedFill = -Mathf.Abs(mfElevationOverTerrain) * mfElevationOverTerrain * FILL_FACTOR_GROUND;
	}

	/// <summary>
	/// The cost grows linearly with height. For example, e = 2 gives 0.05 + 0.1 = 0.15. A viaduct
	/// generates no fill.
	/// </summary>
	private void ComputeCostAndFillForViaductSegment()
	{
		mfCost = BASE_COST_VIADUCT_SEGMENT + mfElevationOverTerrain * BRIDGE_ELEVATION_COST_FACTOR;
		mfGeneratedFill = 0f;
	}

	/// <summary>
	/// This is twice the viaduct cost, so e = 2 gives 0.3.
	/// </summary>
	private void ComputeCostAndFillForViaductDenseSegment()
	{
		mfCost = VIADUCT_CITY_FACTOR * (BASE_COST_VIADUCT_SEGMENT + mfElevationOverTerrain * BRIDGE_ELEVATION_COST_FACTOR);
		mfGeneratedFill = 0f;
	}

	/// <summary>
	/// Set by the most recent link that priced this slice. It stays 0 if no link has.
	/// </summary>
	public float Cost
	{
		get
		{
			return mfCost;
		}
	}

	public float GeneratedFill
	{
		get
		{
			return mfGeneratedFill;
		}
	}
}
