// The start: plays Unity's part and no more. It builds the two levels as the editor's scenes would
// hold them, with blank placeholders for the art and the sound clips, and runs the frame loop.
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Levels {
	/// <summary>
	/// 10.3 world units, the length of 100 steps of 0.103; OnLoop treats it as the circumference of
	/// a ring.
	/// </summary>
	const float LoopLength = 100 * 0.103f;

	public static void Build(int level) {
		if (level == 0) Title();
		else Ride();
	}

	static void Title() {
		AudioSource jingle = Rig().AddComponent<AudioSource>();
		jingle.clip = new AudioClip { name = "jingle" };
		jingle.Play();
		GameObject prompt = Blank("Prompt");
		prompt.AddComponent<BlinkText>();
		new GameObject("TitleGameController").AddComponent<TitleGameController>();
	}

	static void Ride() {
		GameObject rig = Rig();
		Sound sound = rig.AddComponent<Sound>();
		sound.clips = new[] { Clip("loop0"), Clip("loop1") };
		sound.swing = Clip("swing");
		sound.bgm = Clip("bgm");
		rig.AddComponent<Speed>();
		rig.AddComponent<Collider>().radius = 0.3f;

		CurvySpline spline = new GameObject("Spline").AddComponent<CurvySpline>();
		// Sixteen points spaced 10.3 / 16 ≈ 0.644 apart along the ring, which the spline joins
		// into a closed loop.
		for (int i = 0; i < 16; i++) {
			Transform point = new GameObject("ControlPoint" + i).transform;
			point.parent = spline.transform;
			point.position = OnLoop(i * LoopLength / 16, 0);
		}

		GameObject plate = Blank("Plate");
		GameObject[] sushi = { Blank("Tuna"), Blank("Egg"), Blank("Roll") };
		Blank("Nori").transform.parent = sushi[2].transform;
		Material[] plateMaterials = { new Material { name = "Red" }, new Material { name = "Blue" } };
		Distances belt = new GameObject("ConveyorController").AddComponent<Distances>();
		belt.Spline = spline;
		belt.Conveyor = Blank("Conveyor");
		belt.Plate = plate;
		belt.Sushi = sushi;
		belt.PlateMaterial = plateMaterials;

		new GameObject("MainGameController").AddComponent<MainGameController>();

		CustomerPlate tables = new GameObject("CustomerPlate").AddComponent<CustomerPlate>();
		tables.Plate = plate;
		tables.Sushi = sushi;
		tables.PlateMaterial = plateMaterials;
		// Table places go on rings of radius 3 and 4, each 0.7 radians apart.
		tables.PlatePlaces = Enumerable.Range(0, 8).Select(i => Place("PlatePlace", 3, i)).ToArray();
		tables.SushiPlaces = Enumerable.Range(0, 3).Select(i => Place("SushiPlace", 4, i)).ToArray();

		// Trigger zones on the rider's path, at distances along the loop; the rider starts at 5.15.
		foreach ((string tag, string name, float at) in new[] {
			("sound", "bgm", 6.2f), ("speed", "2.5", 7f), ("sound", "1", 8f), ("sound", "swing", 9.5f),
			("speed", "1", 0.5f), ("sound", "stopBgm", 2f), ("sound", "stop", 3.5f) }) {
			// The tag selects the kind of trigger, and the name carries its value, such as a speed
			// of "2.5" or a clip name.
			GameObject trigger = new GameObject(name) { tag = tag };
			// The rig's collider also has a radius of 0.3, so a trigger fires once the two centres
			// come within 0.6.
			trigger.AddComponent<Collider>().radius = 0.3f;
			trigger.transform.position = OnLoop(at, 0.3f);
		}
	}

	static GameObject Rig() {
		GameObject rig = new GameObject("CardboardMain");
		new GameObject("Head").transform.parent = rig.transform;
		return rig;
	}

	static GameObject Blank(string name) {
		GameObject art = new GameObject(name);
		// Each blank gets its own material with the same name, which keeps the renderers of the
		// art apart.
		art.AddComponent<MeshRenderer>().material = new Material { name = name };
		return art;
	}

	static AudioClip Clip(string name) => new AudioClip { name = name };

	static GameObject Place(string name, float radius, int i) {
		GameObject place = new GameObject(name + i);
		// For example, i = 2 at radius 3 gives an angle of 1.4 rad, which puts the place at (0.51,
		// 0.5, 2.96).
		place.transform.position = new Vector3(radius * System.MathF.Cos(i * 0.7f), 0.5f, radius * System.MathF.Sin(i * 0.7f));
		return place;
	}

	static Vector3 OnLoop(float distance, float height) {
		// The radius is 10.3 / 2π ≈ 1.64, so a distance of 5.15 gives an angle of π and the point
		// (-1.64, height, 0).
		float angle = 2 * System.MathF.PI * distance / LoopLength, radius = LoopLength / (2 * System.MathF.PI);
		return new Vector3(radius * System.MathF.Cos(angle), height, radius * System.MathF.Sin(angle));
	}

	/// <summary>One line of what the player would see and hear.</summary>
	public static string Describe() {
		// The alpha of the fade plane under Head, or 0 while no such plane exists.
		float fade = GameObject.Find("Head/Plane")?.GetComponent<Renderer>().material.GetColor("_Color").a ?? 0;
		string line = $"{Time.time,6:F2}s level {Application.loadedLevel} fade {fade:F3}";
		if (Application.loadedLevel == 0) {
			bool shown = GameObject.Find("Prompt").GetComponent<Renderer>().enabled;
			return line + $" prompt {(shown ? "shown" : "hidden")} jingle {GameObject.Find("CardboardMain").GetComponent<AudioSource>().volume:F4}";
		}
		// Copies of the plate that have a parent ride on a belt segment, while copies without one
		// lie on the tables.
		Transform[] plates = Object.FindObjectsOfType<Renderer>().Where(r => r.gameObject.name == "Plate(Clone)").Select(r => r.transform).ToArray();
		return line + $" speed {GameObject.Find("ConveyorController").GetComponent<Distances>().Speed} rider {GameObject.Find("CardboardMain").transform.position}"
			+ $" plates on belt {plates.Count(p => p.parent != null)} on tables {plates.Count(p => p.parent == null)}";
	}
}

public static class Program {
	public static void Main() {
		// This must come before LoadLevel, which calls BuildLevel.
		Engine.BuildLevel = Levels.Build;
		Engine.LoadLevel(0);
		float rideStart = -1, nextLine = 1;
		Stopwatch clock = Stopwatch.StartNew();
		// rideStart stays -1 until the ride level loads, and the loop then runs for 40 more
		// seconds of game time.
		for (long frame = 1; rideStart < 0 || Time.time - rideStart < 40; frame++) {
			Input.anyKey = false;
			// KeyAvailable throws when input is redirected, so the check comes first; every key
			// waiting is drained, and anyKey holds for this frame only.
			while (!System.Console.IsInputRedirected && System.Console.KeyAvailable) {
				System.Console.ReadKey(true);
				Input.anyKey = true;
			}
			Engine.Frame();
			if (rideStart < 0 && Application.loadedLevel == 1) rideStart = Time.time;
			// Adding 1 to nextLine, rather than to Time.time, keeps the printed lines on whole
			// seconds.
			if (Time.time >= nextLine) {
				nextLine += 1;
				System.Console.WriteLine(Levels.Describe());
			}
			// Frame n should end at n * 20 ms of real time; a frame that runs late gets no sleep,
			// so the loop catches up.
			long wait = (long)(frame * Engine.Step * 1000) - clock.ElapsedMilliseconds;
			if (wait > 0) Thread.Sleep((int)wait);
		}
	}
}
