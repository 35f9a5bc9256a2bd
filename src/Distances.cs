/*
 * Moves a ring of conveyor segments along a CurvySpline, carrying random sushi on plates with the
 * camera rig riding one segment. Start waits for the spline, clones the Conveyor template into
 * spaced segments, parents the rig to segment StartPos and fills segments before and after it with
 * plates. FixedUpdate then advances every segment along the looping spline and jiggles the listed
 * plates, which ride along as segment children.
 */
using System.Collections;
using UnityEngine;

public class Distances : MonoBehaviour {
	public CurvySpline Spline; 

	/// <summary>
	/// With StartPos at 50 this defaults to 100 segments; conveyors[StartPos] must exist.
	/// </summary>
	public int ConveyorAmount = 50 + StartPos;
	public GameObject Conveyor;
	public float Speed = 1;

	private const int CalcMovingRange = 10;
	private const int StartPos = 50;

	public GameObject[] Sushi;
	public GameObject Plate;
	public Material[] PlateMaterial;

	// Each conveyor belt segment
	private Transform[] conveyors;
	// Each conveyor belt segment position
	private float[] tf;
	// Each conveyor belt segment direction
	private int[] dir;

	/// <summary>
	/// Only plates that get jiggled; the camera's own plate is never added.
	/// </summary>
	private ArrayList plates = new ArrayList();
	
	int sushiLength;
	int plateLength;
	int indexOfPlateObjectForCamera;

	IEnumerator Start () {
		plateLength = PlateMaterial.Length;
		sushiLength = Sushi.Length;
		if (Spline && Conveyor) {

			while (!Spline.IsInitialized) yield return null;

			Plate.isStatic = true;
			Plate.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			Conveyor.isStatic = true;
			Conveyor.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			Plate.isStatic = true;
			Plate.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			foreach (var g in Sushi){
				g.isStatic = true;

				MeshRenderer meshRenderer = g.GetComponent<MeshRenderer>();
				if (meshRenderer != null) {
					meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}

				foreach (Transform child in g.transform) {
					child.gameObject.isStatic = true;

					MeshRenderer childMeshRenderer = child.GetComponent<MeshRenderer>();
					if (childMeshRenderer != null) {
						childMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}
				}
			}

			conveyors = new Transform[ConveyorAmount];
			tf = new float[ConveyorAmount];
			dir = new int[ConveyorAmount];

			conveyors [0] = Conveyor.transform;
			tf [0] = 0;
			// The sign of Speed fixes each segment's direction here, before Speed is replaced by
			// its absolute value.
			dir [0] = Speed >= 0 ? 1 : -1;
			Conveyor.transform.localScale = new Vector3 (0.7f,0.7f,0.7f);
			Conveyor.transform.position = Spline.InterpolateByDistance (0);

			for (int i = 1; i < ConveyorAmount; i++){
				// Segments sit 0.103 distance units apart, so segment 10 is at 1.03; the template
				// is segment 0.
				tf [i] = Spline.DistanceToTF (i * 0.103f);

				conveyors [i] = getConveyor ();
				conveyors [i].position = Spline.Interpolate (tf [i]);
				conveyors [i].rotation = Spline.GetOrientationFast (tf [i]);
				dir [i] = Speed >= 0 ? 1 : -1;
			}

			GameObject cameraRig = GameObject.Find("CardboardMain");
			cameraRig.transform.parent = conveyors[StartPos];
			cameraRig.transform.localPosition = new Vector3(0, 0.3f, 0);
			cameraRig.transform.localRotation = Quaternion.identity;

			Speed = Mathf.Abs (Speed);

			GameObject plateObjectForCamera = Instantiate(
													Plate, 
													conveyors[StartPos].transform.position, 
													Quaternion.identity);
			plateObjectForCamera.transform.parent = conveyors[StartPos];
			int platePos = 0;
			// Steps of 2 to 4 (the int Random.Range excludes 5) stop short of the camera; with
			// StartPos 50 the last plate lands on 46 to 48.
			while (platePos < StartPos-5) {
				platePos += Random.Range (2,5);
				placeSushiAndPlateOnConveyor(platePos); 
			}
			indexOfPlateObjectForCamera = plates.Count;
			platePos = StartPos + 3;
			placeSushiAndPlateOnConveyor(platePos);
			platePos += 2;
			placeSushiAndPlateOnConveyor(platePos);

			// With 100 segments the last plate lands on segment 95 to 98.
			while (platePos < ConveyorAmount-5) {
				platePos += Random.Range (2,5);
				placeSushiAndPlateOnConveyor(platePos); 
			}
		}
	}
	private void placeSushiAndPlateOnConveyor(int pos){
		GameObject plateObject = Instantiate(
										Plate, 
										conveyors[pos].transform.position, 
										Quaternion.identity);
		plateObject.GetComponent<Renderer>().material = PlateMaterial[Random.Range(0, plateLength)];
		plateObject.transform.parent = conveyors [pos];
		
		int idx = Random.Range(0, sushiLength);
		Quaternion rotationQuat;
		// Segment 0 gets unrotated sushi and stays out of the jiggled list.
		if (pos == 0) {
			rotationQuat = Quaternion.identity;
		} else {
			rotationQuat = Quaternion.Euler(0, Random.Range(0, 360), 0);
			plates.Add(plateObject.transform);
		}
		GameObject sushiObject = Instantiate(
											Sushi[idx], 
											plateObject.transform.position,
											rotationQuat);
		sushiObject.transform.parent = plateObject.transform;
	}

	Transform getConveyor(){
		return Instantiate(Conveyor).transform;
	}

	void FixedUpdate(){
		if (conveyors == null || !Spline.IsInitialized)	return;
		for (int i = 0; i < conveyors.Length; i++){
			// In FixedUpdate, Time.deltaTime is the fixed timestep; Loop clamping wraps tf on the
			// closed spline.
			conveyors [i].position = Spline.MoveBy (ref tf [i], ref dir [i], Speed * Time.deltaTime,CurvyClamping.Loop,0.00000001f);
			conveyors [i].rotation = Spline.GetOrientationFast (tf [i]);
		}

		foreach(Transform t in plates){
			// Rebuilt each step: at Speed 1 lift is at most 59 × 0.000005 = 0.000295 and tilt 0.07
			// degrees.
			t.localPosition = t.up * Random.Range(0, 60) * 0.000005f * Speed;
			t.localRotation = Quaternion.Euler(
				Random.Range(-70, 70) * 0.001f * Speed, 
				t.localRotation.eulerAngles.y, 
				Random.Range(-70, 70) * 0.001f * Speed
			);
			// Yaw accumulates; at Speed 1 each step is at most 29 × 0.0015 × 6 ≈ 0.26 degrees.
			t.Rotate(0, Random.Range(-30, 30) * 0.0015f * (Speed+5), 0);
		}
	}
}
