/*
 * On start, marks the plate and sushi prefabs static with shadows off, then spawns randomly tinted
 * plate stacks and one plate per sushi spot carrying a random, randomly turned sushi.
 */
using UnityEngine;

public  class CustomerPlate : MonoBehaviour {
	public GameObject Plate;
	public GameObject[] Sushi;
	public Material[] PlateMaterial;
	public GameObject[] PlatePlaces;
	public GameObject[] SushiPlaces;
	private int plateLength;
	private int sushiLength;
	void Start () {
		plateLength = PlateMaterial.Length; 
		Plate.isStatic = true;
		Plate.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		sushiLength = Sushi.Length;
		// Only direct children of each sushi prefab are changed as well; deeper descendants are
		// left as they are.
		foreach(GameObject s in Sushi){
			s.isStatic = true;
			MeshRenderer mr = s.GetComponent<MeshRenderer>();
			if (mr != null)
				mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			
			foreach (Transform t in s.transform) {
				t.gameObject.isStatic = true;
				MeshRenderer mrc = t.GetComponent<MeshRenderer>();
				if (mrc != null)
					mrc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
		foreach(GameObject pp in PlatePlaces){
			// The integer Random.Range excludes its upper bound, so each place gets zero, one or
			// two plates.
			for(int count = Random.Range(0, 3), i = 0; i < count;i++){
				// Each plate is raised 0.02 units along the place's up axis per index: 0, then
				// 0.02.
				GameObject p = Instantiate (Plate, pp.transform.position + pp.transform.up * 0.02f * i,Quaternion.identity);
				p.GetComponent<Renderer>().material = PlateMaterial [Random.Range (0, plateLength)];
			}

		}
		foreach(GameObject sp in SushiPlaces){
			GameObject p = Instantiate (Plate, sp.transform.position,Quaternion.identity);
			p.GetComponent<Renderer>().material = PlateMaterial [Random.Range (0, plateLength)];
			int sushiIndex = Random.Range (0, sushiLength);	
			// Only the yaw is random, so the sushi stays upright on its plate.
			Quaternion serveDirection = Quaternion.Euler (0, Random.Range (0, 360),0);
			Instantiate (Sushi [sushiIndex], 
				                    p.transform.position,serveDirection);


		}
		

	}

}
