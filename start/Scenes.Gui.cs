// The GUI's own scene, "Loading" (the program's first): its loading screen loads the main menu, with the
// loading picture shown full screen, or in VR on a quad before the headset by the VRController in loading mode.
using UnityEngine;

public static partial class Scenes
{
    static void Loading()
    {
        Camera main = new GameObject("Main Camera").AddComponent<Camera>();
        main.tag = "MainCamera";
        Texture2D picture = Tile("loadingPicture");
        new GameObject("loadingImage").AddComponent<FullscreenImage>().image = picture;
        VRRig(vr =>
        {
            vr.loading = true;
            vr.loadingImageMat = new Material("") { name = "loadingImage mat" };
            vr.fullScreenTexture = picture;
        });
        GameObject root = GuiRoot();
        var loading = Screen<LoadingScreen>(root, "LoadingScreen", true);
        loading.startScreen = true;
        loading.levelToLoad = LevelNames.mainMenu;
        Text(loading.transform, "loadingText", "Loading...", 0f, 0f);
    }
}
