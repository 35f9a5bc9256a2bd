/*
 * Fades the view in from black: a plane just in front of the head loses 0.005 alpha per fixed
 * step, so 200 steps, then the component removes itself.
 */
using UnityEngine;

public class MainGameController : MonoBehaviour {

	Material fadeMaterial;
	GameObject fadePlane;

	void Awake () {
		GameObject head = GameObject.Find("CardboardMain/Head");
		fadePlane = GameObject.CreatePrimitive (PrimitiveType.Plane);
		// Without its collider the plane takes no part in physics.
		Destroy(fadePlane.GetComponent<Collider>());
		fadePlane.transform.parent = head.transform;
		fadePlane.transform.localPosition = new Vector3(0, 0, 0.1f);
		fadePlane.transform.localScale = new Vector3(3, 3, 3);
		fadePlane.transform.localRotation = Quaternion.Euler(90, 180, 0);
			
		fadeMaterial = fadePlane.GetComponent<Renderer>().material;
		fadeMaterial.shader = Shader.Find("Transparent/Diffuse");
		fadeMaterial.SetColor("_Color",new Color(0f, 0f, 0f, 1f));
	}
	void FixedUpdate () {
        Color color = fadeMaterial.GetColor("_Color");
		float alpha = color.a;
		alpha -= 0.005f;
		if(alpha > 0) {
			color.a = alpha;
			fadeMaterial.SetColor("_Color",color);
		} else {
			Destroy(this);
		}
	}
}
