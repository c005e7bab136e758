/*
 * Checks start-up and the loading screen. Saved screen settings are applied before the next level
 * loads, platform tags are chosen from the screen height, and the loader sizes its camera, image
 * and background from the screen. It fades in, loads the level, fades out on Hide and destroys
 * itself, and finishing calls reuse a live loader or make an opaque one.
 */
using System;
using Braveland;
using UnityEngine;
using Xunit;

public class LoaderTests : TestBase
{
    [Fact]
    public void StartUpAppliesTheSavedResolutionThenLoadsTheNextLevel()
    {
        // The saved size is applied within two frames, and level 1 loads on the third.
        PlayerPrefs.SetInt("ScreenWidth", 1280);
        PlayerPrefs.SetInt("ScreenHeight", 720);
        new GameObject("Init").AddComponent<InitGraphicsScreen>();
        Step(2);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.Equal(0, Application.loadedLevel);
        Step();
        Assert.Equal(1, Application.loadedLevel);
    }

    [Theory]
    [InlineData(1920, 1080, "world-retina", false)]
    [InlineData(1024, 768, "", false)]
    [InlineData(2048, 1536, "retina world-retina", true)]
    public void PlatformTagsFollowTheScreenHeight(int width, int height, string tags, bool retina)
    {
        // A height of 768 gives no tags, 1080 gives world-retina and 1536 also gives retina with
        // isRetina set.
        Screen.SetResolution(width, height, false);
        var core = new GameObject("Core").AddComponent<PPGraphicsCore>();
        core.configuration = new GraphicsConfiguration();
        Assert.Equal(tags, string.Join(" ", core.platformTags));
        Assert.Equal(retina, core.isRetina);
    }

    private static Loader Loaded()
    {
        // Finds the live loader, since LoadLevel does not return it.
        return (Loader)UnityEngine.Object.FindObjectOfType(typeof(Loader));
    }

    [Fact]
    public void LoadingFadesInLoadsThenHidesAndGoes()
    {
        // Main with the data folder must return 0 before LoadLevel is used here.
        Assert.Equal(0, Program.Main(new[] { folder }));
        Screen.SetResolution(1920, 1080, false);
        Loader.LoadLevel("Battle");
        var loader = Loaded();
        // The orthographic size is half the 1080 screen height, and the image scale and its x of
        // 200 grow by the same 540/384.
        Assert.Equal(540f, loader.camera.orthographicSize);
        Assert.Equal(540f / 384f, loader.image.transform.localScale.x, 4);
        Assert.Equal(200f * 540f / 384f, loader.image.transform.position.x, 3);
        Assert.Contains(loader.image.startSprite, new[] { "farmer", "magician", "robber", "ogrr", "swordman" });
        // The screen aspect 1920/1080 divided by the 1364/768 aspect gives the UV width, widened
        // by 2 pixels out of 1920.
        var uvWidth = (1920f / 1080f) / (1364f / 768f);
        Assert.Equal(uvWidth * (1f + 2f / (1080f * 1920f / 1080f)), loader.background.uvArea.width, 4);
        // 1082 is the 1080 screen height plus the same 2 pixels.
        Assert.Equal(1082f, loader.background.size.y, 3);

        const float dt = 1f / 32f;
        // Five frames of 1/32 s each.
        Step(5, dt);
        Assert.Equal(0.125f / 0.3f, loader.background.opacity, 3);
        Assert.Equal(0.075f / 0.25f, loader.opacityController.opacity, 3);
        Step(5, dt);
        // The level is not loaded after ten frames, only on the eleventh.
        Assert.Null(Application.loadedLevelName);
        Step(1, dt);
        Assert.Equal("Battle", Application.loadedLevelName);
        Assert.True(loader);
        Assert.Equal(1f, loader.background.opacity);

        // A second Hide adds nothing: the fade-out timing below matches a single Hide.
        loader.Hide();
        loader.Hide();
        Step(3, dt);
        Assert.True(loader.background.unloadRequired);
        Assert.True(loader.spriteBundle.unloadRequired);
        // After three frames only one frame of the 0.4 s fade-out has passed.
        Assert.Equal((0.4f - dt) / 0.4f, loader.background.opacity, 3);
        Step(11, dt);
        Assert.True(loader);
        // A destroyed loader tests false, so the loader is still alive after 14 frames and gone
        // after 15.
        Step(1, dt);
        Assert.False(loader);
    }

    [Fact]
    public void OnRetinaTheViewIsHalved()
    {
        // Registering the loader prefabs alone is enough for LoadLevel here.
        Program.RegisterLoaderPrefabs();
        Screen.SetResolution(2560, 1600, false);
        Loader.LoadLevel("Battle");
        // At 2560 by 1600 the size is 400, a quarter of the height instead of half.
        Assert.Equal(400f, Loaded().camera.orthographicSize);
        Assert.Equal(400f / 384f, Loaded().image.transform.localScale.x, 4);
    }

    [Fact]
    public void FinishingReusesTheLiveLoaderOrMakesAnOpaqueOne()
    {
        Program.RegisterLoaderPrefabs();
        // A second call returns the same live loader.
        var loader = Loader.FinishLoading();
        Assert.Same(loader, Loader.FinishLoading());
        Step();
        // A loader made this way is fully opaque after one frame and loads no level.
        Assert.Equal(1f, loader.background.opacity);
        Assert.Equal(1f, loader.opacityController.opacity);
        Step(2);
        Assert.Null(Application.loadedLevelName);

        // LoadMain gives a LoaderMain, which FinishLoadingMain returns while it lives.
        var main = Loader.LoadMain("Menu");
        Assert.IsType<LoaderMain>(main);
        Assert.Same(main, Loader.FinishLoadingMain());
        UnityEngine.Object.Destroy(main.gameObject);
        // Once that loader is destroyed, FinishLoadingMain makes a new one, also opaque after a
        // frame.
        var finished = Loader.FinishLoadingMain();
        Assert.NotSame(main, finished);
        Step();
        Assert.Equal(1f, finished.background.opacity);
    }
}
