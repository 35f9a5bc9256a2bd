/*
 * Puts a transparent black plane in front of the head, then fades it to opaque while lowering the
 * jingle volume, and loads scene 1.
 */
using UnityEngine;
public class TitleGameController : MonoBehaviour {

	private bool fadeStart = false;
	private Material fadeMaterial;
	private GameObject fadePlane;
	private AudioSource jingle;
	// Use this for initialization


	void Awake () {
		GameObject head = GameObject.Find ("CardboardMain/Head");
		jingle = GameObject.Find ("CardboardMain").GetComponent<AudioSource> ();
		fadePlane = GameObject.CreatePrimitive (PrimitiveType.Plane);
		Destroy(fadePlane.GetComponent<Collider>());
		fadePlane.transform.parent = head.transform;
		fadePlane.transform.localPosition = new Vector3(0f,0f,5f);
		fadePlane.transform.localScale = new Vector3 (3f, 3f, 3f);
		fadePlane.transform.localRotation = Quaternion.Euler(90f,180f,0f);
		fadeMaterial = fadePlane.GetComponent<Renderer> ().material;
		// The transparent shader lets the zero alpha set next keep the plane invisible at first.
		fadeMaterial.shader = Shader.Find("Transparent/Diffuse");
		fadeMaterial.SetColor("_Color",new Color(0,0,0,0));


	}
	void FixedUpdate () {
		// Any key or 15 seconds of runtime starts the fade, and nothing resets it.
		if (Input.anyKey || Time.time > 15) {

			fadeStart = true;

		}
			
		if (fadeStart) {
			Color color = fadeMaterial.GetColor ("_Color");
			float alpha = color.a;
			// At 0.01 per fixed step, opacity reaches 1 after about 100 steps.
			alpha += 0.01f;
			if (alpha < 1) {
				color.a = alpha;
				fadeMaterial.SetColor ( "_Color",color);
				jingle.volume -=  0.009f;
			} else {
				Application.LoadLevel (1);
			}

		}
	}
}
