using UnityEngine;

/// <summary>
/// Keeps a flat quad under the caster on the receiver layer and fades it out as the caster rises.
/// </summary>
public class BirdShadowHandler : MonoBehaviour {

	public string recieverLayerName = "<Enter a Layer Name>";
	public float shadowSize = 0.1f;
	public float aspect = 1.0f;
	public bool autoSize = true;
	public float distanceMin = 0.1f;
	public float distanceMax = 2.8f;

	private float distanceRange;
	public Material shadowMaterial;
	private int recieverLayerMask;
	private string intensityName = "_Intensity";
	
	GameObject _shadowCaster=null; // object casting the shadow
	RaycastHit rayHit;
	MeshFilter meshFilter;
	Vector3 tmpVec3;
	
	void Awake () {
		recieverLayerMask = LayerMask.NameToLayer(recieverLayerName);
		// NameToLayer returns -1 for an unknown name.
		if (recieverLayerMask == -1) {
			throw new System.Exception("DropShadow Script: Layername not existent");
		} else {
			// turn the layer index into a bit mask
			recieverLayerMask = 1 << recieverLayerMask;
		}

		// load mesh
		meshFilter = gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>(); // mandatory but no settings needed
		renderer.castShadows = renderer.receiveShadows = false;
		renderer.material = shadowMaterial;
		// LateUpdate writes this property every frame, so a material without it is rejected up
		// front.
		if (!renderer.material.HasProperty(intensityName)) {
			throw new System.Exception("DropShadow Script: Assigned Shadow Material doesn't have 'Intensity' property");
		}
		
		distanceRange = distanceMax - distanceMin;
		meshFilter.mesh = CreatePlaneMesh(shadowSize,aspect);
		// Casts its own shadow by default; assigning a caster resizes the quad when autoSize is
		// on.
		shadowCaster = gameObject;
	}
	
	void LateUpdate () {
		if (_shadowCaster != null) {
			// Beyond distanceMax nothing is hit, and the shadow keeps its last place and
			// intensity.
			if (Physics.Raycast(_shadowCaster.transform.position,Vector3.down,out rayHit,distanceMax,recieverLayerMask)) { // if something is hit
				tmpVec3 = _shadowCaster.transform.position;
				tmpVec3.y -= rayHit.distance;
				transform.position = tmpVec3;
				transform.rotation = Quaternion.identity;

				// Intensity is 1 at distanceMin or closer and 0 at distanceMax; with defaults, a
				// hit at 1.45 gives 0.5.
				renderer.material.SetFloat(intensityName,1.0f-(Mathf.Clamp(rayHit.distance,distanceMin,distanceMax)-distanceMin)/distanceRange);
			}
			
		} else {
			// Without a caster the shadow object deactivates itself.
			enableShadow = false; // no caster!
		}	
	}

	public bool enableShadow {
		get {
			return gameObject.active;
		}
		set {
			if (_shadowCaster != null) {
				gameObject.active = value;
			} else {
				gameObject.active = false;
			}
		}
	}
	
	public GameObject shadowCaster {
		get {
			return _shadowCaster;
		}
		set {
			if (value != null && autoSize == true) {
				if (value.GetComponent<MeshFilter>()) {
					Mesh shadowMesh = value.GetComponent<MeshFilter>().mesh; // take the size of the mesh (alway use scale(1,1,1) for meshes)
					// CreatePlaneMesh spans -size..size in x, so the quad ends up twice this
					// width.
					shadowSize = shadowMesh.bounds.size.x * value.transform.localScale.x; // enlarge instead of localScale
					meshFilter.mesh.Clear(); // clear previous shadow

	// create custom plane mesh ... much faster than using "Mesh Builders"			
					meshFilter.mesh = CreatePlaneMesh(shadowSize,aspect);
				}
			}
			_shadowCaster = value; // save the object to cast the shadow from
		}
	}
	
	Mesh CreatePlaneMesh(float size, float aspect) {
		Mesh m = new Mesh();
		// Depth is size/aspect on each side, so aspect 2 gives a quad half as deep as it is wide.
		Vector3[] v = new Vector3[4] {
			new Vector3(size,0,size/aspect),
			new Vector3(size,0,-size/aspect),
			new Vector3(-size,0,size/aspect),
			new Vector3(-size,0,-size/aspect)
		};
		
		Vector2[] u = new Vector2[4] {
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(0, 0)
		};
		
		int[] tri = new int[6] {
			0, 1, 2, // lower Left Triangle
			2, 1, 3 // upper Right Triangle
		};
		
		m.vertices = v;
		m.uv = u;
		m.triangles = tri;
		return m;
	}
}
