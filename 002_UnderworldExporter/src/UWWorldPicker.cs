/*
 * Casts a ray through everything within range, drops hits that should not stop the eye, and
 * records what is frontmost and what can be picked up. Measure drives everything: it gathers the
 * physics hits and runs each one through four filters (the player's body, transparent sprite
 * pixels, sprites hidden behind a deck, and a triangle test for models). It then classifies each
 * surviving hit and sorts the results by distance. fReadFrontmost and fReadPickable both read that
 * sorted Hits list, so they must run after the final sort.
 */
using System;
using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;

/// <summary>What the crosshair is pointed at in the world.
/// </summary>
public static class UWWorldPicker
{
	/// <summary>
	/// The distance limit that Measure(Ray) passes on when the caller gives no range.
	/// </summary>
	public const float Range = 4000f;

	/// <summary>
	/// The vertical part of a sprite's up axis once its lean is capped. It is also the lowest value
	/// fMissesSpritePixels will divide by when scaling the vertical offset.
	/// </summary>
	public const float SpriteHeightFloor = 0.9238795f;

	/// <summary>
	/// The largest horizontal length that a sprite's up axis may have before it is capped.
	/// </summary>
	public const float SpriteLeanLimit = 0.3826834f;

	/// <summary>
	/// Upper bound, inclusive, of the ID range that IsPassThroughEffect checks.
	/// </summary>
	private const int AnimationLastId = 463;

	/// <summary>The crosshair ray: straight down the middle of the view.</summary>
	public static Ray CrosshairRay()
	{
		return CrosshairRay(Camera.main);
	}

	public static Ray CrosshairRay(Camera pOCamera)
	{
		// Without a camera, a fixed ray from the origin pointing forward is returned, so callers
		// always get a ray.
		if (pOCamera == null)
		{
			return new Ray(Vector3.zero, Vector3.forward);
		}
		return pOCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
	}

	public static Measurement Measure(Ray pORay)
	{
		return Measure(pORay, Range);
	}

	public static Measurement Measure(Ray pORay, float pfRange)
	{
		Measurement measurement = new Measurement();
		measurement.Ray = pORay;
		// RaycastAll returns hits in no guaranteed order, so they are sorted before they are
		// filtered.
		RaycastHit[] lORayHits = Physics.RaycastAll(pORay, pfRange);
		Array.Sort(lORayHits, delegate(RaycastHit lOA, RaycastHit lOB)
		{
			return lOA.distance.CompareTo(lOB.distance);
		});
		for (int i = 0; i < lORayHits.Length; i++)
		{
			RaycastHit raycastHit = lORayHits[i];
			if (raycastHit.collider == null)
			{
				continue;
			}
			UWEntityInfo componentInParent = raycastHit.collider.GetComponentInParent<UWEntityInfo>();
			// A trigger counts only when it belongs to an entity. Bare triggers are ignored.
			if (raycastHit.collider.isTrigger && componentInParent == null)
			{
				continue;
			}
			if (fIsPlayerBody(raycastHit))
			{
				continue;
			}
			if (fMissesSpritePixels(pORay, raycastHit))
			{
				continue;
			}
			if (fCoveredByDeck(pORay, raycastHit, componentInParent))
			{
				continue;
			}
			float distance = raycastHit.distance;
			// NotAModel keeps the collider distance, Missed drops the hit, and Crossed replaces
			// the distance with the point where the ray actually meets the mesh.
			if (fModelShape(pORay, raycastHit, ref distance) != ShapeEnum.Missed)
			{
				measurement.Hits.Add(new Hit
				{
					Raw = raycastHit,
					Entity = componentInParent,
					Kind = fClassify(raycastHit, componentInParent),
					Distance = distance
				});
			}
		}
		// Sorted again because model hits may now carry a mesh distance that differs from their
		// collider distance.
		measurement.Hits.Sort((Hit pOA, Hit pOB) => pOA.Distance.CompareTo(pOB.Distance));
		fReadFrontmost(measurement);
		fReadPickable(measurement);
		return measurement;
	}

	/// <summary>
	/// The checks run in order, so the first match wins: an entity that is both a door and pickable
	/// is classed as Door. A trigger with an entity becomes WalkOver only if none of the earlier
	/// cases apply.
	/// </summary>
	private static HitKind fClassify(RaycastHit pOHit, UWEntityInfo pOEntity)
	{
		if (pOEntity == null || pOEntity.ObjectData == null)
		{
			return HitKind.Geometry;
		}
		int iD = pOEntity.ObjectData.ID;
		if (pOEntity.IsDoor)
		{
			return HitKind.Door;
		}
		if (UWObjectIds.IsCreature(iD))
		{
			return HitKind.Creature;
		}
		if (iD == 356)
		{
			return HitKind.Bridge;
		}
		if (pOEntity.CanBePickedUp)
		{
			return HitKind.Pickable;
		}
		if (IsPassThroughEffect(iD))
		{
			return HitKind.PassThroughEffect;
		}
		if (UWObjectIds.IsAnimated(iD))
		{
			return HitKind.AnimatedSolid;
		}
		if (pOHit.collider.isTrigger)
		{
			return HitKind.WalkOver;
		}
		return HitKind.Solid;
	}

	/// <summary>
	/// Takes the first hit that is not a pass-through effect. If an effect came first and the next
	/// hit has no entity, the effect is used instead. Examples: [Effect, Geometry] gives the
	/// effect; [Effect, Creature] gives the creature; [Effect, Effect] gives the first effect; an
	/// empty list leaves HasFrontmost false.
	/// </summary>
	private static void fReadFrontmost(Measurement pOResult)
	{
		bool lbEffectSeen = false;
		RaycastHit lOEffectHit = default(RaycastHit);
		UWEntityInfo lOEffectEntity = null;
		foreach (Hit hit in pOResult.Hits)
		{
			if (hit.Kind == HitKind.PassThroughEffect)
			{
				if (!lbEffectSeen)
				{
					lbEffectSeen = true;
					lOEffectHit = hit.Raw;
					lOEffectEntity = hit.Entity;
				}
				continue;
			}
			if (lbEffectSeen && hit.Entity == null)
			{
				break;
			}
			pOResult.HasFrontmost = true;
			pOResult.FrontmostHit = hit.Raw;
			pOResult.Frontmost = hit.Entity;
			return;
		}
		if (lbEffectSeen)
		{
			pOResult.HasFrontmost = true;
			pOResult.FrontmostHit = lOEffectHit;
			pOResult.Frontmost = lOEffectEntity;
		}
	}

	/// <summary>
	/// Looks through pass-through effects and walk-over triggers, and stops at any other kind.
	/// [WalkOver, Pickable] yields the item, while [Solid, Pickable] yields nothing.
	/// </summary>
	private static void fReadPickable(Measurement pOResult)
	{
		foreach (Hit hit in pOResult.Hits)
		{
			switch (hit.Kind)
			{
			case HitKind.Pickable:
				pOResult.Pickable = hit.Entity;
				return;
			case HitKind.PassThroughEffect:
			case HitKind.WalkOver:
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// True for IDs from 448 through AnimationLastId except 457 and 458. For example, 450 gives
	/// true, while 457 and 464 give false.
	/// </summary>
	public static bool IsPassThroughEffect(int piObjectId)
	{
		if (piObjectId >= 448 && piObjectId <= AnimationLastId && piObjectId != 457)
		{
			return piObjectId != 458;
		}
		return false;
	}

	/// <summary>
	/// A CharacterController counts as the player's body by itself. Any other collider counts if a
	/// UWPlayerMovement sits on it or on one of its parents.
	/// </summary>
	private static bool fIsPlayerBody(RaycastHit pOHit)
	{
		if (pOHit.collider != null)
		{
			if (!(pOHit.collider is CharacterController))
			{
				return pOHit.collider.GetComponentInParent<UWPlayerMovement>() != null;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only box colliders on model entities with a readable mesh get the triangle test. Pickable
	/// models on triggers keep their box distance. The ray is moved into the mesh's local space and
	/// the nearest positive crossing over every submesh is kept. That point is mapped back to world
	/// space, and its distance from the ray origin is returned through pfDistance.
	/// </summary>
	private static ShapeEnum fModelShape(Ray pORay, RaycastHit pOHit, ref float pfDistance)
	{
		if (pOHit.collider == null || !(pOHit.collider is BoxCollider))
		{
			return ShapeEnum.NotAModel;
		}
		UWEntityInfo lOEntity = pOHit.collider.GetComponent<UWEntityInfo>();
		MeshFilter lOMeshFilter = pOHit.collider.GetComponent<MeshFilter>();
		if (lOEntity == null || !lOEntity.IsModel || lOMeshFilter == null || lOMeshFilter.sharedMesh == null)
		{
			return ShapeEnum.NotAModel;
		}
		if (pOHit.collider.isTrigger && lOEntity.CanBePickedUp)
		{
			return ShapeEnum.NotAModel;
		}
		Mesh sharedMesh = lOMeshFilter.sharedMesh;
		if (!sharedMesh.isReadable)
		{
			return ShapeEnum.NotAModel;
		}
		Transform transform = lOMeshFilter.transform;
		Vector3 lOLocalOrigin = transform.InverseTransformPoint(pORay.origin);
		Vector3 lOLocalDirection = transform.InverseTransformDirection(pORay.direction);
		Vector3[] vertices = sharedMesh.vertices;
		float lfNearest = float.MaxValue;
		for (int i = 0; i < sharedMesh.subMeshCount; i++)
		{
			int[] triangles = sharedMesh.GetTriangles(i);
			// The j + 2 bound skips a trailing incomplete triangle.
			for (int j = 0; j + 2 < triangles.Length; j += 3)
			{
				float lfCrossing = fRayCrossesTriangleAt(lOLocalOrigin, lOLocalDirection, vertices[triangles[j]], vertices[triangles[j + 1]], vertices[triangles[j + 2]]);
				// Requiring a value above zero rejects both crossings behind the origin and the 0
				// that signals a miss.
				if (lfCrossing > 0f && lfCrossing < lfNearest)
				{
					lfNearest = lfCrossing;
				}
			}
		}
		if (lfNearest == float.MaxValue)
		{
			return ShapeEnum.Missed;
		}
		Vector3 lOWorldPoint = transform.TransformPoint(lOLocalOrigin + lOLocalDirection * lfNearest);
		pfDistance = Vector3.Distance(pORay.origin, lOWorldPoint);
		return ShapeEnum.Crossed;
	}

	/// <summary>
	/// Hides a sprite entity when it and the eye are on opposite sides of its tile's deck and the
	/// ray reaches that deck within the same tile. Example: deck at y=2, sprite at y=1, eye at y=3
	/// gives (1-2)*(3-2) = -1, so the sprite is tested. A sprite at y=2.5 gives a positive product
	/// and is not covered.
	/// </summary>
	private static bool fCoveredByDeck(Ray pORay, RaycastHit pOHit, UWEntityInfo pOEntity)
	{
		if (pOEntity == null || pOEntity.IsModel || pOEntity.ObjectData == null || pOHit.collider == null)
		{
			return false;
		}
		Vector3 position = pOHit.collider.transform.position;
		if (!UWOwnTile.TryGetDeck(position, out var lfDeckY))
		{
			return false;
		}
		float lfEyeY = pORay.origin.y;
		if ((position.y - lfDeckY) * (lfEyeY - lfDeckY) >= 0f)
		{
			return false;
		}
		Vector2Int lOTile = UWOwnTile.TileOf(position);
		Camera main = Camera.main;
		Vector3 lOViewAxis = ((main != null) ? main.transform.forward : pORay.direction);
		float lfDot = Vector3.Dot(pORay.direction, lOViewAxis);
		// The first test checks where the ray crosses the plane through the sprite that faces the
		// view. If that point lies on the eye's side of the deck in the same tile, the sprite is
		// covered.
		if (lfDot > 1E-05f)
		{
			Vector3 lOPlanePoint = pORay.origin + pORay.direction * (Vector3.Dot(position - pORay.origin, lOViewAxis) / lfDot);
			if ((lOPlanePoint.y - lfDeckY) * (lfEyeY - lfDeckY) > 0f && UWOwnTile.TileOf(lOPlanePoint) == lOTile)
			{
				return true;
			}
		}
		if (Mathf.Abs(pORay.direction.y) < 1E-05f)
		{
			return false;
		}
		// The second test checks the distance along the ray to the deck height. It applies only
		// ahead of the eye, and only if that crossing falls in the sprite's tile.
		float lfDeckDistance = (lfDeckY - lfEyeY) / pORay.direction.y;
		if (lfDeckDistance > 0f)
		{
			return UWOwnTile.TileOf(pORay.origin + pORay.direction * lfDeckDistance) == lOTile;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the billboard's facing axes from the camera, projects the ray onto the sprite's
	/// plane, and maps the point to a texel through the quad's corners and UVs. The hit is a miss
	/// when that texel's alpha is below the cutoff, which defaults to 0.5 if the material has none,
	/// or when the point lies outside the quad. Any missing or unreadable part returns false, which
	/// keeps the hit.
	/// </summary>
	private static bool fMissesSpritePixels(Ray pORay, RaycastHit pOHit)
	{
		Collider collider = pOHit.collider;
		if (collider == null)
		{
			return false;
		}
		UWEntityInfo lOEntity = collider.GetComponent<UWEntityInfo>();
		MeshFilter lOMeshFilter = collider.GetComponent<MeshFilter>();
		MeshRenderer lORenderer = collider.GetComponent<MeshRenderer>();
		if (lOEntity == null || lOEntity.IsModel || lOMeshFilter == null || lOMeshFilter.sharedMesh == null || lORenderer == null || lORenderer.sharedMaterial == null)
		{
			return false;
		}
		Material sharedMaterial = lORenderer.sharedMaterial;
		string lsShader = ((sharedMaterial.shader != null) ? sharedMaterial.shader.name : string.Empty);
		if (lsShader != "UW/Billboard" && lsShader != "UW/BillboardPalette")
		{
			return false;
		}
		Texture2D lOTexture = (sharedMaterial.HasProperty(UWShaderIds.MainTex) ? (sharedMaterial.mainTexture as Texture2D) : null);
		if (lOTexture == null && sharedMaterial.HasProperty(UWShaderIds.IndexTex))
		{
			lOTexture = sharedMaterial.GetTexture(UWShaderIds.IndexTex) as Texture2D;
		}
		Mesh sharedMesh = lOMeshFilter.sharedMesh;
		Camera main = Camera.main;
		if (lOTexture == null || !lOTexture.isReadable || !sharedMesh.isReadable || sharedMesh.vertexCount < 4 || main == null)
		{
			return false;
		}
		Vector3 lOViewAxis = main.worldToCameraMatrix.GetRow(2);
		Vector3 lONormal = lOViewAxis.normalized;
		lOViewAxis.y = 0f;
		// The tiny z offset keeps the vector from being zero when the view is straight up or down
		// and its horizontal part vanishes.
		Vector3 lORight = Vector3.Cross((lOViewAxis + new Vector3(0f, 0f, 0.0001f)).normalized, Vector3.up).normalized;
		Vector3 lOUp = Vector3.Cross(lORight, lONormal).normalized;
		Vector3 lOUpLevel = new Vector3(lOUp.x, 0f, lOUp.z);
		// Example: a horizontal part of length 0.6 exceeds the limit, so up becomes (0,
		// SpriteHeightFloor, 0) plus that part scaled down to length SpriteLeanLimit.
		if (lOUpLevel.magnitude > SpriteLeanLimit)
		{
			lOUp = new Vector3(0f, SpriteHeightFloor, 0f) + lOUpLevel * (SpriteLeanLimit / lOUpLevel.magnitude);
		}
		Vector3 position = collider.transform.position;
		float lfDot = Vector3.Dot(pORay.direction, lONormal);
		if (Mathf.Abs(lfDot) < 1E-05f)
		{
			return false;
		}
		Vector3 lOPlanePoint = pORay.origin + pORay.direction * (Vector3.Dot(position - pORay.origin, lONormal) / lfDot);
		float lfOffsetX = Vector3.Dot(lOPlanePoint - position, lORight);
		float lfOffsetY = Vector3.Dot(lOPlanePoint - position, lOUp) / Mathf.Max(main.transform.up.y, SpriteHeightFloor);
		Vector3[] vertices = sharedMesh.vertices;
		Vector2[] uv = sharedMesh.uv;
		if (uv == null || uv.Length < 4)
		{
			return false;
		}
		// Vertex 0 to 1 is taken as the quad's width and vertex 0 to 3 as its height. uv[0], uv[1]
		// and uv[3] are matched to the same corners.
		float lfQuadWidth = vertices[1].x - vertices[0].x;
		float lfQuadHeight = vertices[3].y - vertices[0].y;
		if (Mathf.Abs(lfQuadWidth) < 1E-05f || Mathf.Abs(lfQuadHeight) < 1E-05f)
		{
			return false;
		}
		float lfFractionX = (lfOffsetX - vertices[0].x) / lfQuadWidth;
		float lfFractionY = (lfOffsetY - vertices[0].y) / lfQuadHeight;
		if (lfFractionX < 0f || lfFractionX > 1f || lfFractionY < 0f || lfFractionY > 1f)
		{
			return true;
		}
		float lfU = Mathf.Lerp(uv[0].x, uv[1].x, lfFractionX);
		float lfV = Mathf.Lerp(uv[0].y, uv[3].y, lfFractionY);
		// The clamp keeps a fraction of exactly 1 on the texture. With width 64 and u=1, floor
		// gives 64, which is clamped to 63.
		int x = Mathf.Clamp(Mathf.FloorToInt(lfU * (float)lOTexture.width), 0, lOTexture.width - 1);
		int y = Mathf.Clamp(Mathf.FloorToInt(lfV * (float)lOTexture.height), 0, lOTexture.height - 1);
		float lfCutoff = (sharedMaterial.HasProperty(UWShaderIds.Cutoff) ? sharedMaterial.GetFloat(UWShaderIds.Cutoff) : 0.5f);
		return lOTexture.GetPixel(x, y).a < lfCutoff;
	}

	/// <summary>
	/// Möller–Trumbore ray–triangle test. It returns the distance parameter along pODirection, or 0
	/// when the ray is nearly parallel (|determinant| &lt; 1e-6) or passes outside the triangle.
	/// </summary>
	private static float fRayCrossesTriangleAt(Vector3 pOOrigin, Vector3 pODirection, Vector3 pOA, Vector3 pOB, Vector3 pOC)
	{
		Vector3 lOEdge1 = pOB - pOA;
		Vector3 lOEdge2 = pOC - pOA;
		Vector3 lOPVec = Vector3.Cross(pODirection, lOEdge2);
		float lfDeterminant = Vector3.Dot(lOEdge1, lOPVec);
		if (Mathf.Abs(lfDeterminant) < 1E-06f)
		{
			return 0f;
		}
		float lfInverse = 1f / lfDeterminant;
		Vector3 lOTVec = pOOrigin - pOA;
		float lfU = Vector3.Dot(lOTVec, lOPVec) * lfInverse;
		if (lfU < 0f || lfU > 1f)
		{
			return 0f;
		}
		Vector3 lOQVec = Vector3.Cross(lOTVec, lOEdge1);
		float lfV = Vector3.Dot(pODirection, lOQVec) * lfInverse;
		if (lfV < 0f || lfU + lfV > 1f)
		{
			return 0f;
		}
		return Vector3.Dot(lOEdge2, lOQVec) * lfInverse;
	}

	/// <summary>Everything along one ray, nearest first, and what of it counts.</summary>
	public sealed class Measurement
	{
		public Ray Ray;

		/// <summary>
		/// Needed because Frontmost is null for geometry hits. FrontmostHit is meaningful only when
		/// this is true.
		/// </summary>
		public bool HasFrontmost;

		public RaycastHit FrontmostHit;

		public UWEntityInfo Frontmost;

		public UWEntityInfo Pickable;

		/// <summary>The pickable item if there is one, otherwise the frontmost thing.</summary>
		public UWEntityInfo SpellTarget
		{
			get
			{
				if (Pickable == null)
				{
					return Frontmost;
				}
				return Pickable;
			}
		}

		/// <summary>
		/// After Measure, this holds only the hits that passed every filter, nearest first.
		/// </summary>
		public readonly List<Hit> Hits = new List<Hit>();
	}

	public struct Hit
	{
		public RaycastHit Raw;

		public UWEntityInfo Entity;

		public HitKind Kind;

		/// <summary>
		/// Equal to Raw.distance except on models, where it is the distance to the mesh crossing.
		/// </summary>
		public float Distance;
	}

	public enum HitKind
	{
		Geometry,
		Door,
		Creature,
		Bridge,
		Pickable,
		PassThroughEffect,
		AnimatedSolid,
		Solid,
		WalkOver
	}

	private enum ShapeEnum
	{
		NotAModel,
		Missed,
		Crossed
	}
}
