using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs src/'s scripts on a level that the example builds, on the stand-in's frame loop.
public class JobTests {
	/// <summary>
	/// Time.time and Input.anyKey are static and outlive a test, so they are cleared before the
	/// level is built; BuildLevel must be set before LoadLevel, which calls it.
	/// </summary>
	static void Load(int level) {
		Engine.BuildLevel = Levels.Build;
		Input.anyKey = false;
		Time.time = 0;
		Engine.LoadLevel(level);
	}

	static void Step(int frames = 1) {
		for (int i = 0; i < frames; i++) Engine.Frame();
	}

	/// <summary>
	/// GameObject.Find gives null while the plane does not exist, so reading this before the first
	/// frame throws.
	/// </summary>
	static float FadeAlpha => GameObject.Find("Head/Plane").GetComponent<Renderer>().material.GetColor("_Color").a;
	static Distances Belt => GameObject.Find("ConveyorController").GetComponent<Distances>();

	/// <summary>Moves a new trigger collider onto the rider and steps once.</summary>
	static void Enter(string tag, string name) {
		GameObject trigger = new GameObject(name) { tag = tag };
		trigger.AddComponent<Collider>();
		trigger.transform.position = GameObject.Find("CardboardMain").transform.position;
		Step();
	}

	static Transform[] Named(string name) =>
		Object.FindObjectsOfType<Renderer>().Where(r => r.gameObject.name == name).Select(r => r.transform).ToArray();

	static Transform[] Segments() => Named("Conveyor").Concat(Named("Conveyor(Clone)")).ToArray();

	/// <summary>
	/// Segment i should sit at arc distance i * 0.103 + distance on the spline; one frame at speed
	/// 1 moves the belt 0.02.
	/// </summary>
	static void AssertTravelled(float distance) {
		Transform[] segments = Segments();
		Assert.Equal(100, segments.Length);
		for (int i = 0; i < segments.Length; i++)
			Assert.True(Vector3.Distance(Belt.Spline.InterpolateByDistance(i * 0.103f + distance), segments[i].position) < 1e-3f, "segment " + i);
	}

	[Fact]
	public void TitleFadesOnAKeyOrAfterFifteenSecondsAndLoadsTheRide() {
		Load(0);
		AudioSource jingle = GameObject.Find("CardboardMain").GetComponent<AudioSource>();
		// The frame adds 0.02 first, so this frame runs at 14.92 and the next at 15.02; the alpha
		// of 0.01 is one frame of fade.
		Time.time = 14.9f;
		Step();
		Assert.Equal(0, FadeAlpha);
		Time.time = 15;
		Step();
		Assert.Equal(0.01f, FadeAlpha, 5);
		Assert.True(jingle.volume < 1);
		// After 99 fading frames the title is still loaded, and two more frames bring the ride in,
		// about 100 frames at 0.01 each.
		Step(98);
		Assert.Equal(0, Application.loadedLevel);
		Step(2);
		Assert.Equal(1, Application.loadedLevel);

		Load(0);
		// The key is held for a single frame, yet the alpha reaches 0.02 after two, so the fade
		// keeps going once it has begun.
		Input.anyKey = true;
		Step();
		Input.anyKey = false;
		Step();
		Assert.Equal(0.02f, FadeAlpha, 5);
	}

	[Fact]
	public void PromptIsHiddenForTheFirstFifthOfASecondOfEachCycle() {
		Load(0);
		Renderer prompt = GameObject.Find("Prompt").GetComponent<Renderer>();
		// Each check runs at time + 0.02: 0.02 and 1.52 fall in the hidden part of a cycle, while
		// 0.22 and 2.92 do not.
		foreach ((float time, bool shown) in new[] { (0f, false), (0.2f, true), (1.5f, false), (2.9f, true) }) {
			Time.time = time;
			Step();
			Assert.Equal(shown, prompt.enabled);
		}
	}

	[Fact]
	public void RideFadesInOverTwoHundredStepsAndKeepsThePlane() {
		Load(1);
		Step();
		// One frame takes the alpha from 1 to 0.995, so it needs 200 frames to reach 0; the
		// controller is removed then, but the plane stays.
		Assert.Equal(0.995f, FadeAlpha, 5);
		Step(198);
		Assert.NotNull(GameObject.Find("MainGameController").GetComponent<MainGameController>());
		Step(2);
		Assert.Null(GameObject.Find("MainGameController").GetComponent<MainGameController>());
		Assert.NotNull(GameObject.Find("CardboardMain/Head/Plane"));
	}

	[Fact]
	public void BeltCarriesTheRiderAndPlatesRoundTheLoop() {
		Load(1);
		Step();
		AssertTravelled(0.02f);
		Transform[] segments = Segments();
		Transform rider = GameObject.Find("CardboardMain").transform;
		// 50 * 0.103 = 5.15, the rider's start distance, and this is why segment 50 carries the
		// rider and holds no plate.
		Assert.Same(segments[50], rider.parent);
		Assert.Equal(new Vector3(0, 0.3f, 0), rider.localPosition);
		Transform[] plates = segments.Select(s => s.Cast<Transform>().FirstOrDefault(c => c.gameObject.name == "Plate(Clone)")).ToArray();
		Assert.Empty(plates[50]);
		int[] served = Enumerable.Range(0, 100).Where(i => i != 50 && plates[i] != null).ToArray();
		Assert.Contains(53, served);
		Assert.Contains(55, served);
		Assert.All(served, i => Assert.Single(plates[i]));
		// Gaps between plates are checked only on pairs that do not straddle segment 50, since the
		// rider's segment leaves a wider gap.
		Assert.All(served.Zip(served.Skip(1)).Where(p => p.First > 50 || p.Second < 50), p => Assert.InRange(p.Second - p.First, 2, 4));
		Step(30);
		AssertTravelled(0.62f);
	}

	[Fact]
	public void NegativeSpeedRunsTheBeltBackwardsAndBecomesPositive() {
		Load(1);
		// After one frame the speed reads +1, yet the belt has moved -0.02.
		Belt.Speed = -1;
		Step();
		Assert.Equal(1, Belt.Speed);
		AssertTravelled(-0.02f);
	}

	[Fact]
	public void BeltWithoutASplineLaysNothingOut() {
		Load(1);
		Belt.Spline = null;
		Step(2);
		Assert.Single(Segments());
		Assert.Null(GameObject.Find("CardboardMain").transform.parent);
	}

	[Fact]
	public void SpeedTriggerSetsTheBeltSpeedFromItsName() {
		Load(1);
		Step();
		Enter("speed", "2.5");
		Assert.Equal(2.5f, Belt.Speed);
		// In de-DE the comma is the decimal separator, so a result of 0.5 shows that trigger names
		// are parsed without the current culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Enter("speed", "0.5");
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Assert.Equal(0.5f, Belt.Speed);
	}

	[Fact]
	public void TriggersWithOtherNamesOrTagsChangeNothing() {
		Load(1);
		Step();
		Enter("speed", "fast");
		Enter("Untagged", "2.5");
		Assert.Equal(1, Belt.Speed);
		AudioSource[] sources = GameObject.Find("CardboardMain").GetComponents<AudioSource>();
		Enter("sound", "loud");
		Assert.Null(sources[0].clip);
		Assert.True(sources[1].isPlaying);
		Assert.True(sources[1].volume < 0.1f);
	}

	[Fact]
	public void SoundFadesInCrossfadesAndPlaysWhatTheTriggersName() {
		Load(1);
		// A still belt keeps the rider clear of the example's own triggers.
		Belt.Speed = 0;
		Step();
		Sound sound = GameObject.Find("CardboardMain").GetComponent<Sound>();
		AudioSource[] sources = GameObject.Find("CardboardMain").GetComponents<AudioSource>();
		// The indices follow the order in which Sound adds its sources to the rig.
		AudioSource first = sources[1], second = sources[0], bgm = sources[3];
		Assert.Same(sound.clips[0], first.clip);
		Assert.True(first.isPlaying);
		// After one frame the volume is 0.1 * 0.02; the outgoing loop drops by 0.7 * 0.02 per
		// frame, so it reaches zero in about 72 frames (1 / 0.7 ≈ 1.43 s).
		Assert.Equal(0.1f * 0.02f, first.volume, 5);

		Enter("sound", "1");
		Assert.Same(sound.clips[1], second.clip);
		Assert.True(second.isPlaying);
		Assert.Equal(0.1f * 0.02f, second.volume, 5);
		Assert.Equal(1 - 0.7f * 0.02f, first.volume, 5);
		Step(72);
		Assert.False(first.isPlaying);

		Enter("sound", "bgm");
		Assert.Same(sound.bgm, bgm.clip);
		Assert.True(bgm.isPlaying);
		Assert.Equal(0.5f, bgm.volume);
		Enter("sound", "stopBgm");
		Assert.True(bgm.volume < 0.5f);
		// 180 frames are 3.6 s, enough for the faded background music to stop.
		Step(180);
		Assert.False(bgm.isPlaying);

		Enter("sound", "stop");
		Assert.Null(first.clip);
		Step(72);
		Assert.False(second.isPlaying);

		var heard = new System.IO.StringWriter();
		// The stub's AudioSource writes what would be heard to the console, so the output is
		// captured to look for the one-shot.
		System.Console.SetOut(heard);
		Enter("sound", "swing");
		Assert.Contains("play once swing", heard.ToString());
	}

	[Fact]
	public void TablesGetPlatesWithSushiAndStacksOfPlates() {
		Load(1);
		Step();
		CustomerPlate tables = GameObject.Find("CustomerPlate").GetComponent<CustomerPlate>();
		Transform[] plates = Named("Plate(Clone)").Where(p => p.parent == null).ToArray();
		Transform[] sushi = tables.Sushi.SelectMany(s => Named(s.name + "(Clone)")).Where(s => s.parent == null).ToArray();
		foreach (GameObject place in tables.SushiPlaces) {
			Assert.Single(plates, p => Vector3.Distance(p.position, place.transform.position) < 1e-5f);
			Assert.Single(sushi, s => Vector3.Distance(s.position, place.transform.position) < 1e-5f);
		}
		foreach (GameObject place in tables.PlatePlaces) {
			Transform[] stack = plates.Where(p => Vector3.Distance(p.position, place.transform.position) < 0.1f).ToArray();
			Assert.InRange(stack.Length, 0, 2);
			for (int i = 0; i < stack.Length; i++)
				Assert.Contains(stack, p => Vector3.Distance(p.position, place.transform.position + place.transform.up * 0.02f * i) < 1e-5f);
		}
		Assert.All(plates, p => Assert.Contains(p.GetComponent<Renderer>().material, tables.PlateMaterial));
	}
}
