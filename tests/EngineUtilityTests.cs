using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Xunit.Collection("Engine")]
public class EngineUtilityTests
{
	[Fact]
	public void UVAnimationScrollsTheMaterialWithTime()
	{
		Engine.Fresh();
		var go = new GameObject("river");
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		go.AddComponent<UVAnimation>();
		Player.Run(1f);
		Vector2 offset = go.renderer.material.GetTextureOffset("_MainTex");
		// After one second, each offset must equal Time.time times its rate, reduced with % 1, to
		// four decimal places.
		Assert.Equal((Time.time * -0.2f) % 1, offset.x, 4);
		Assert.Equal((Time.time * 0.03f) % 1, offset.y, 4);
		// Without this check, a run in which time never advanced would pass with a zero offset.
		Assert.NotEqual(0f, offset.x);
	}

	[Fact]
	public void ApolloUtilKnowsOnlyAppleDevices()
	{
		Engine.Fresh();
		Assert.Equal(2, ApolloUtil.PlatformID);
		Assert.Equal(0, ApolloUtil.DeviceID);
	}

	[Fact]
	public void MosaicCameraSettingMakesTheMosaicMaterial()
	{
		Engine.Fresh();
		var mosaic = new GameObject("camera").AddComponent<MosaicCameraSetting>();
		mosaic.changeMosaicParam(8f, 6f, 0.5f);
		// _MosaicMaterial is private, so it is read through reflection. Renaming that field breaks
		// this test at run time, not at compile time.
		var mat = (Material)typeof(MosaicCameraSetting).GetField("_MosaicMaterial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mosaic);
		Assert.Equal(new[] { 8f, 6f, 0.5f }, new[] { mat.GetFloat("_DotX"), mat.GetFloat("_DotY"), mat.GetFloat("_ColorValue") });
		// Exactly one keyword, MOSAIC_ON, may be enabled.
		Assert.Equal(new[] { "MOSAIC_ON" }, mat.shaderKeywords);
		Assert.Equal("Chronicle/HalfDotMosaic", mat.shader.name);
	}

	[Fact]
	public void AutoSizeTitleFitsTheBackgroundToTheText()
	{
		Engine.Fresh();
		var title = new GameObject("title").AddComponent<AutoSizeTitle>();
		title.titleText = new GameObject("text").AddComponent<UILabel>();
		title.backgroundSprite = new GameObject("bg").AddComponent<UISprite>();
		title.rightEdgeDecorSprite = new GameObject("right").AddComponent<UISprite>();
		title.rightEdgeDecorFlip = true;
		title.edgeDecorTransform = new Vector3(20f, 30f, 1f);
		title.titleText.lineWidth = 200;
		Player.Frame();
		// Worked numbers: lineWidth 200 plus 39 on each side gives a background width of 278.
		Assert.Equal(200 + 39 * 2, title.backgroundSprite.transform.localScale.x);
		// The right decoration sits at half that width plus 4, which is 143.
		Assert.Equal(278 / 2 + 4, title.rightEdgeDecorSprite.transform.localPosition.x);
		// rightEdgeDecorFlip makes the x scale -20, the negated x of edgeDecorTransform.
		Assert.Equal(-20f, title.rightEdgeDecorSprite.transform.localScale.x);
		// Shrinking the text must refit the background on a later frame: 100 plus 78 gives 178.
		title.titleText.lineWidth = 100;
		Player.Frame();
		Assert.Equal(100 + 39 * 2, title.backgroundSprite.transform.localScale.x);
	}

	[Fact]
	public void DebugUtilsLogsErrorsAndStopsOnAFailedAssert()
	{
		Engine.Fresh();
		var logged = new List<string>();
		// Only Error-type messages are kept. Before update there must be exactly three: "broken",
		// the 20000-character string cut to 18000 characters, and the failed assert's message. The
		// empty string and the passing assert add nothing.
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error) logged.Add(text); });
		DebugUtils.LogError("broken");
		DebugUtils.LogError(string.Empty);
		DebugUtils.LogError(new string('x', 20000));
		DebugUtils.Assert(true, "fine");
		Assert.Throws<System.Exception>(() => DebugUtils.Assert(false, "bad card"));
		DebugUtils.LogDelay.create();
		// LogDelay holds "late" back, so it is not among the three; it arrives only after update,
		// as logged[3].
		DebugUtils.LogDelay.LogError("late");
		Assert.Equal(3, logged.Count);
		DebugUtils.LogDelay.update();
		// The callback is removed before the assertions, so a failing check cannot leave it
		// registered on the shared Application.
		Application.RegisterLogCallback(null);
		Assert.Equal(new[] { "broken", new string('x', 18000) }, logged.GetRange(0, 2));
		Assert.StartsWith("Assertion Failed!! bad card", logged[2]);
		Assert.StartsWith("latestack: ", logged[3]);
	}

	[Fact]
	public void WWWErrorsOnAHostThatIsNotThisMachine()
	{
		Engine.Fresh();
		var www = new WWW("http://far-away.example/x");
		// The request must finish within the 5-second bound given to RunUntil and then report an
		// error.
		Assert.True(Player.RunUntil(() => www.isDone, 5f));
		Assert.True(www.hasError());
	}
}

[Xunit.Collection("Engine")]
public class GameUtilityTests
{
	[Fact]
	public void PairsSortByTheirDistance()
	{
		// The characters are null, so only the float decides the order. CompareFindList must turn
		// 3, 1, 2 into 1, 2, 3.
		var list = new List<chUtils.Pair<CharaBehavior, float>> {
			new chUtils.Pair<CharaBehavior, float>(null, 3f),
			new chUtils.Pair<CharaBehavior, float>(null, 1f),
			new chUtils.Pair<CharaBehavior, float>(null, 2f),
		};
		list.Sort(new chUtils.CompareFindList());
		Assert.Equal(new[] { 1f, 2f, 3f }, list.ConvertAll(p => p.Length));
		// Length stays writable after the pair is built.
		list[0].Length = 9f;
		Assert.Equal(9f, list[0].Length);
	}

	[Fact]
	public void ConstantsSetAndReadFlags()
	{
		// FIRE and POISON are added in turn to an empty set. The expected string lists them in
		// that order, each followed by a space, so it ends with a trailing space.
		long flags = Constants.AddAttackFlag(Constants.AddAttackFlag(0, ATTACK_FLAG.FIRE), ATTACK_FLAG.POISON);
		Assert.True(Constants.GetAttackFlag(flags, ATTACK_FLAG.POISON));
		Assert.False(Constants.GetAttackFlag(flags, ATTACK_FLAG.ICE));
		Assert.Equal("FIRE POISON ", Constants.getAttackFlagString(flags));
		Assert.Equal(ELEMENT_TYPE.GREEN, Constants.GetJobMana(JOB_TYPE.HEALER));
		Assert.True(Constants.isSkillAttackForEnemy(SKILL_TYPE.SHOOT_SPREAD));
		Assert.False(Constants.isSkillAttackForEnemy(SKILL_TYPE.LOCKED_HEAL));
		Assert.True(Constants.isSkillLockType(SKILL_TYPE.LOCKED_HEAL));
	}

	[Fact]
	public void ResizeAssetResizesOnlyOnAnIPadScreen()
	{
		// The same steps run twice, with a fresh engine each time. At 960x640 the asset must stay
		// untouched; at 1024x768 it must take the given scale and position. Only x and y change: z
		// stays 1 in scale and 7 in position.
		foreach (bool iPad in new[] { false, true }) {
			Engine.Fresh();
			Screen.SetResolution(iPad ? 1024 : 960, iPad ? 768 : 640, true);
			var asset = new GameObject("frame");
			asset.transform.localPosition = new Vector3(1f, 2f, 7f);
			var resize = new GameObject("resize").AddComponent<ResizeAsset>();
			// These private arrays each hold one entry here and are set before the first frame.
			Set(resize, "m_UIAssets", new[] { asset });
			Set(resize, "m_scale", new[] { new Vector3(2f, 3f, 0f) });
			Set(resize, "m_position", new[] { new Vector3(5f, 6f, 0f) });
			Player.Frame();
			Assert.Equal(iPad ? new Vector3(2f, 3f, 1f) : Vector3.one, asset.transform.localScale);
			Assert.Equal(iPad ? new Vector3(5f, 6f, 7f) : new Vector3(1f, 2f, 7f), asset.transform.localPosition);
		}
	}

	[Fact]
	public void TextureManagerLoadsAFileOnce()
	{
		string dir = Engine.Fresh();
		string path = System.IO.Path.Combine(dir, "face.jpg");
		// The file holds three bytes, not a real image.
		System.IO.File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
		var manager = new GameObject("textures").AddComponent<TextureManager>();
		// Loading the same path twice gives index 0 both times, so the second load adds no entry.
		Assert.Equal(0, manager.LoadTexture(path));
		Assert.Equal(0, manager.LoadTexture(path));
		// The texture is known by the file name without its extension.
		Assert.True(manager.IsExist("face"));
		// The test waits up to 5 seconds for the texture looked up by name to become non-null.
		Assert.True(Player.RunUntil(() => manager.GetTexture("face") != null, 5f));
		Assert.Equal(0, manager.GetIndex("face"));
		// Lookups by name and by index must return the same object.
		Assert.Same(manager.GetTexture("face"), manager.GetTexture(0));
		manager.UnloadAll();
		Assert.False(manager.IsExist("face"));
	}

	static void Set(object target, string field, object value)
	{
		// A misspelt or renamed field makes GetField return null, and this call then throws.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}
}
