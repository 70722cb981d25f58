/*
 * Steps the game's frame-based graphics helpers one frame at a time, by calling Main directly or
 * by stepping the engine loop, and records the shown sprite, position or alpha after each frame to
 * compare with hand-traced sequences. Anim and AnimForImage share one scene test through the shown
 * delegate. Tests that build engine objects start with EngineLoop.Reset, since the loop, Lib.inst
 * and the frame rate are static and shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GAF.Collections;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AnimGfxTests {
  /// <summary>
  /// Each call gives a new sprite, so every frame below is a distinct object; its size and pivot
  /// play no part in the assertions.
  /// </summary>
  static Sprite NewSprite() => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(.5f, .5f));

  [Theory]
  [InlineData(false)]
  [InlineData(true)]
  public void ScenesLoopSegueDelayAndFinish(bool image) {
    EngineLoop.Reset();
    new GameObject("lib").AddComponent<Lib>();
    Sprite[] s = Enumerable.Range(0, 4).Select(i => NewSprite()).ToArray();
    var scenes = new Dictionary<string, AnimScene> {
      { "loop", new AnimScene(new[] { s[0], s[1] }) },
      { "go", new AnimScene(new[] { s[2], null }, false, null, "end") },
      { "end", new AnimScene(new[] { s[3], s[0] }, false) },
    };
    Anim a;
    Func<Sprite> shown;
    // Taken from the pool in both cases: with an Image nothing hands it back, which the last
    // assertion relies on.
    SpriteRenderer r = Recycler.Get(Vector3.zero, null, "fx", "anim");
    if (image) {
      Image img = new GameObject("img").AddComponent<Image>();
      a = new AnimForImage(img, scenes, "loop");
      shown = () => img.sprite;
    } else {
      a = new Anim(r, scenes, "loop");
      shown = () => r.sprite;
    }
    // Each sample is read after that frame's Main, so on the two-frame looping scene Run(4) gives
    // s0, s1, s0, s1.
    Sprite[] Run(int n) => Enumerable.Range(0, n).Select(i => { a.Main(); return shown(); }).ToArray();
    Assert.Equal(new[] { s[0], s[1], s[0], s[1] }, Run(4));
    // A null frame holds the last sprite; the end goes on to the segue, which stops on its last frame.
    a.SetScene("go");
    // Traced: go shows s2 and its null frame keeps s2; the segue end shows s3 and then s0; end,
    // which does not loop and has no segue, stays on s0.
    Assert.Equal(new[] { s[2], s[2], s[3], s[0], s[0] }, Run(5));
    Assert.True(a.active);
    // The blank sprite appears at once and lasts two more frames before loop starts again from s0.
    a.DelayScene(2, "loop");
    Assert.Same(Lib.inst.blank, shown());
    Assert.Equal(new[] { Lib.inst.blank, Lib.inst.blank, s[0] }, Run(3));
    a.destroyOnFinish = true;
    a.SetScene("end");
    // Three frames run past the two-frame end scene, so the anim finishes and becomes inactive.
    Run(3);
    Assert.False(a.active);
    // A finished anim ignores SetScene, so its name stays end.
    a.SetScene("loop");
    Assert.Equal("end", a.name);
    // Only a sprite renderer goes back to the pool.
    Assert.Equal(image, r.gameObject.activeSelf);
  }

  [Theory]
  [InlineData("Linear", 6, 12, 24)]
  [InlineData("QuartEaseIn", 6, 1.5, 24)]
  [InlineData("Stab", 6, 24, 0)]
  [InlineData("Nope", 1, 22, 0)]
  public void EaseEndsAtItsTarget(string name, int at, float x, float end) {
    // Each row names a public static method of Easing, bound by reflection to the EaseGfx.Ease
    // delegate; every ease moves x from 0 toward 24 over 12 frames while y stays 5.
    var ease = (EaseGfx.Ease)Delegate.CreateDelegate(typeof(EaseGfx.Ease), typeof(Easing).GetMethod(name));
    var go = new GameObject("ease");
    var g = new EaseGfx(go, new Vector3(0, 5, 0), new Vector3(24, 5, 0), ease, 12);
    int frames = 0;
    while (g.active) {
      g.Main();
      // At frame 6 of 12, Linear is at 24·0.5 = 12 and QuartEaseIn at 24·0.5⁴ = 1.5.
      if (++frames == at) Assert.Equal(x, go.transform.localPosition.x, 3);
    }
    Assert.Equal(12, frames);
    Assert.Equal(new Vector3(end, 5, 0), go.transform.localPosition);
  }

  [Fact]
  public void BezierAndFadeReachTheirEnds() {
    EngineLoop.Reset();
    var go = new GameObject("curve");
    // 2 frames of delay, 4 steps of 0.25 to the end, held 1 frame.
    var b = new BezierGfx(new Vector3(0, 0, 5), new Vector3(40.7f, -20.2f, 0), new Vector3(0, 30, 0),
      new Vector3(40, 30, 0), .25f, go, 2, 1);
    var ys = new List<float>();
    while (b.active) {
      b.Main();
      ys.Add(go.transform.localPosition.y);
    }
    // The anchors pull the middle up; whole units; z stays.
    Assert.Equal(new[] { 0f, 0, 16, 19, 8, -21, -21, -21 }, ys);
    // Positions come out floored: the end x of 40.7 gives 40 and the end y of -20.2 gives -21,
    // while z keeps the start's 5 and not the end's 0.
    Assert.Equal(new Vector3(40, -21, 5), go.transform.localPosition);

    var r = new GameObject("fade").AddComponent<SpriteRenderer>();
    r.color = new Color(.5f, .5f, .5f, .3f);
    // The constructor already sets alpha to the start value of 1 in place of 0.3; the recorded
    // fade then stops at 0.25 without writing 0.
    var f = new FadeGfx(r, 1, 0, 4, 1, true);
    var alphas = new List<float> { r.color.a };
    while (f.active) {
      f.Main();
      alphas.Add(r.color.a);
    }
    Assert.Equal(new[] { 1, 1, .75f, .5f, .25f, .25f }, alphas);
    // Kill writes the end state, white with alpha 0, which replaces the 0.5 grey; the renderer's
    // object is gone after the next step.
    f.Kill();
    Assert.Equal(new Color(1, 1, 1, 0), r.color);
    EngineLoop.Step();
    Assert.True(r.gameObject == null);
  }

  [Fact]
  public void DestroyGfxLivesItsFramesOrItsClip() {
    EngineLoop.Reset();
    // Saved and restored after the loop so that later tests see the old static rate.
    int rate = Application.targetFrameRate;
    Application.targetFrameRate = 40;
    var set = new GameObject("set").AddComponent<DestroyGfx>();
    set.frames = 3;
    var clip = new GameObject("clip");
    // Only the first clip's length counts; the 1-second clip would need 40 steps, past the loop's
    // limit of 12.
    clip.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController {
      animationClips = new[] { new AnimationClip { length = .25f }, new AnimationClip { length = 1 } } };
    clip.AddComponent<DestroyGfx>();
    int setGone = 0, clipGone = 0;
    for (int i = 1; i <= 12 && clipGone == 0; i++) {
      EngineLoop.Step();
      if (setGone == 0 && set == null) setGone = i;
      if (clip == null) clipGone = i;
    }
    Application.targetFrameRate = rate;
    Assert.Equal(3, setGone);
    // 0.25 s of the first clip at 40 frames a second.
    Assert.Equal(10, clipGone);
  }

  [Fact]
  public void FadeImagesAndFadeSpritesRunTheirFrames() {
    EngineLoop.Reset();
    var fi = new GameObject("images").AddComponent<FadeImages>();
    Image img = new GameObject("img").AddComponent<Image>();
    Animator ia = new GameObject("a").AddComponent<Animator>();
    fi.frames = 4;
    fi.images = new List<Image> { img };
    fi.animators = new List<Animator> { ia };
    EngineLoop.Step();
    Assert.Equal(1, img.color.a);
    fi.Fade();
    // Fade turns the animators off at once; with 4 frames, each step lowers alpha by 0.25, and the
    // step that reaches 0 destroys the component.
    Assert.False(ia.enabled);
    var alphas = new List<float>();
    while (fi != null) {
      EngineLoop.Step();
      alphas.Add(img.color.a);
    }
    Assert.Equal(new[] { .75f, .5f, .25f, 0 }, alphas);

    // Awake reads frames: set them while the object is inactive.
    var go = new GameObject("sprites");
    go.SetActive(false);
    var fs = go.AddComponent<FadeSprites>();
    SpriteRenderer r = new GameObject("r").AddComponent<SpriteRenderer>();
    Animator sa = new GameObject("a").AddComponent<Animator>();
    fs.frames = 2;
    fs.renderers = new List<SpriteRenderer> { r };
    fs.animators = new List<Animator> { sa };
    // Activating runs Awake, which leaves alpha at 0 and the animator off.
    go.SetActive(true);
    alphas = new List<float> { r.color.a };
    var on = new List<bool> { sa.enabled };
    // Traced: the first two steps fade in to 0.5 and then 1 and turn the animator on once alpha is
    // full; the third step holds; Fade before the fourth step turns the animator off and drops
    // alpha to 0.5; the fifth step destroys it.
    for (int i = 0; i < 5 && fs != null; i++) {
      if (i == 3) fs.Fade();
      EngineLoop.Step();
      alphas.Add(r.color.a);
      on.Add(sa.enabled);
    }
    // In, stay until Fade, out; destroyed at zero without drawing it.
    Assert.Equal(new[] { 0, .5f, 1, 1, .5f, .5f }, alphas);
    Assert.Equal(new[] { false, false, true, true, false, false }, on);
    Assert.True(fs == null);
  }
}
