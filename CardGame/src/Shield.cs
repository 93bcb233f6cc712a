/*
 * Shows a timed shield effect over an element: a spinning, fading shield sprite with god rays, a
 * particle aura, a stencil-masked sheen, a shockwave ring and a seconds countdown. Show starts the
 * fade-ins and the appear script, and when that script completes it starts the 20-second dismissal
 * timer, the shockwave and the idle pulse. Hide reverses this, and the fade-out's completion
 * finally disables the component. While the element is guarded the dismissal timer is not advanced
 * and the counter shows infinity instead of seconds. Update drives the curve players and timers by
 * hand, except fadeIn, fadeOut and runSheenTimer, which are added to the level.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;

#endregion Using Directives

namespace CardGame
{
  public class Shield : PBComponent
  {
    /// <summary>
    /// Lifetime of the shield in milliseconds once the appear script completes; UpdateTimerCounter
    /// subtracts the dismissal timer's elapsed time from it to get the remaining seconds.
    /// </summary>
    private const float PERFECT_HARMONY_DURATION = 20000f;
    private SoundManager sound;
    private Text timerText;
    private Sprite shield;
    private Sprite shieldStencil;
    private Sprite shieldSheen;
    /// <summary>
    /// Milliseconds since the current sheen sweep began; reset to 0 by runSheenTimer, and
    /// UpdateSheen only moves the sheen while it is at most 350.
    /// </summary>
    private float sheenTime;
    private Vector2 shieldSheenStartPos;
    private Vector2 shieldSheenDesiredPos;
    private Timer runSheenTimer;
    private Timer removePerfectHarmony;
    private Timer setTimerText;
    /// <summary>
    /// Countdown of counter ticks, set to 20 by Show and decremented by UpdateTimerCounter; it
    /// picks the tick that freezes the particles and the tick that stops the counter.
    /// </summary>
    private int time;
    private Sprite godRays1;
    private Sprite godRays2;
    private DynamicParticleSystem shieldSystem;
    private ColorCurvePlayer fadeIn;
    private ColorCurvePlayer fadeOut;
    private ProtectedText protectedText;
    private string infinity;
    /// <summary>
    /// Holds "1" to "20" so that each tick indexes a prebuilt string.
    /// </summary>
    private string[] numValues;
    private ColorCurvePlayer fadeInCurve;
    private ColorCurvePlayer fadeOutCurve;
    private ColorCurvePlayer textFadeInCurve;
    private MotionScriptPlayer appearScript;
    private MotionScriptPlayer hideScript;
    private MotionScriptPlayer idleScript;
    private Sprite shockwave;
    private Refract refract;
    private ColorCurvePlayer fadeOutShockwave;
    private PBCurvePlayer shockwaveScaleCurve;
    private Element element;

    public Shield(Element element, Timer.Action dismissed)
    {
      // Stays hidden and disabled until Show is called.
      Visible = false;
      Enabled = false;
      sound = SoundManager.GetSoundManager();

      this.refract = (Refract)PBComponent.Game.Services.GetService(typeof(Refract));

      this.element = element;

      SpriteSheet explosionSpriteSheet = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
      ParticleParameters p = new ParticleParameters();
      p.startScale = new Vector2(1f);
      p.scaleVariance = new Vector2(0.2f);
      p.endScale = Vector2.Zero;
      p.lifeTime = 1350f;
      p.lifetimeVariance = 175f;
      p.rotationAmt = 3f;
      p.rotationVariance = 5f;
      p.Blending = ParticleParameters.BlendType.Additive;
      p.Texture = explosionSpriteSheet.Texture;
      p.useAsSpriteSheet = true;
      p.SourceRectangle = explosionSpriteSheet["ShieldParticle"];
      p.startColor = new Color(Color.Purple, (byte)255);
      p.endColor = Color.TransparentWhite;
      p.speed = 1f;
      p.speedVariance = 1.25f;
      p.startPosVariance = new Vector2(10f);
      shieldSystem = new DynamicParticleSystem(425, Vector2.Zero, 0, 360, 0f, ref p, DynamicParticleSystem.Priority.VeryLow);
      shieldSystem.IsInfinite = true;
      // The particle system, shield, god rays, shockwave and text are all placed at the element's
      // coordinates as they are when the shield is built.
      shieldSystem.Coords = element.Coords;

      SpriteSheet gameSpriteSheet = PBComponent.Game.Content.Load<SpriteSheet>("GameSpriteSheet"); 
      shield = new Sprite();
      shield.Texture = gameSpriteSheet.Texture;
      shield.SourceRectangle = gameSpriteSheet["Shield"];
      shield.Coords = element.Coords;
      shield.Origin = new Vector2(shield.SourceRectangle.Value.Width / 2, shield.SourceRectangle.Value.Height / 2);
      shield.Color = Color.TransparentWhite;

      shieldStencil = new Sprite();
      shieldStencil.Texture = gameSpriteSheet.Texture;
      shieldStencil.SourceRectangle = gameSpriteSheet["ShieldOutline"];
      shieldStencil.Origin = new Vector2(shieldStencil.SourceRectangle.Value.Width / 2, shieldStencil.SourceRectangle.Value.Height / 2);
      shieldStencil.Coords = shield.Coords;

      shieldSheen = new Sprite();
      shieldSheen.Texture = gameSpriteSheet.Texture;
      shieldSheen.SourceRectangle = gameSpriteSheet["ShieldSheen"];
      shieldSheen.Origin = new Vector2(shieldSheen.SourceRectangle.Value.Width / 2, shieldSheen.SourceRectangle.Value.Height / 2);
      // Starting sheen position only; runSheenTimer overwrites it before each sweep.
      shieldSheen.Coords = (shieldStencil.Coords - shieldStencil.Origin) * -1.15f; 
      shieldSheen.Rotate(-15f);

      godRays1 = new Sprite();
      godRays1.Texture = gameSpriteSheet.Texture;
      godRays1.SourceRectangle = gameSpriteSheet["ShieldGodRays"];
      godRays1.Origin = new Vector2(godRays1.SourceRectangle.Value.Width / 2, godRays1.SourceRectangle.Value.Height / 2);
      godRays1.Coords = element.Coords;
      godRays1.Scale = new Vector2(0.65f);
      // The second ray layer is a clone, so Update can spin the two copies in opposite directions
      // at different speeds.
      godRays2 = (Sprite)godRays1.Clone();

      protectedText = new ProtectedText(element.Coords);

      shockwave = new Sprite();
      shockwave.Texture = gameSpriteSheet.Texture;
      shockwave.SourceRectangle = gameSpriteSheet["BrightRing"];
      shockwave.Origin = new Vector2(shockwave.SourceRectangle.Value.Width / 2, shockwave.SourceRectangle.Value.Height / 2);
      shockwave.Coords = element.Coords;
      shockwave.Scale = Vector2.Zero;
      shockwave.Visible = false;

      SpriteFont font = GameFonts.GetFont("UnsteadyOversteer");
      timerText = new Text("", font, shield.Coords, Vector2.One, 0f, Color.TransparentBlack);

      ColorCurve c = new ColorCurve();
      c.AddColorKey(Color.TransparentBlack, 0f);
      c.AddColorKey(Color.Black, 100f);
      ColorCurve c2 = new ColorCurve();
      c2.AddColorKey(Color.Black, 0f);
      c2.AddColorKey(Color.TransparentBlack, 100f);
      ColorCurve c3 = new ColorCurve();
      c3.AddColorKey(Color.Black, 0f);
      c3.AddColorKey(Color.TransparentBlack, 750f);
      c3.AddColorKey(Color.Black, 1500f);
      c3.PostLoopType = CurveLoopType.Cycle;

      MotionScript m = new MotionScript();
      m.AddKey(0f, Vector2.Zero, 0f, Vector2.One);
      // After 20 seconds of counted time this hides the shield and notifies the caller through
      // dismissed.
      removePerfectHarmony = new Timer(PERFECT_HARMONY_DURATION, new Timer.Action(() =>
      {
        Hide();
        dismissed();
      }), 1);
      removePerfectHarmony.Pause();
      // Kept out of the world so it only advances through Update, which skips it while the element
      // is guarded.
      removePerfectHarmony.RemoveFromWorld();

      // Fires once per second to refresh the counter; UpdateTimerCounter resets it itself on every
      // tick.
      setTimerText = new Timer(1000, new Timer.Action(UpdateTimerCounter));
      setTimerText.Pause();
      setTimerText.RemoveFromWorld();

      Random random = new Random();
      // The first sweep waits a random 1000 to 4499 ms, because Random.Next excludes its upper
      // bound.
      runSheenTimer = new Timer(random.Next(1000, 4500), new Timer.Action(() =>
      {
        // Both end points lie 95 units from the shield's centre along the diagonal of its origin,
        // so the sweep crosses from the minus-origin side to the plus-origin side; for a square
        // sprite the direction is about (0.707, 0.707), so it runs from about Coords - (67, 67) to
        // Coords + (67, 67).
        Vector2 dir = (shield.Coords + shield.Origin);
        Vector2 dirFromCenter = dir - shield.Coords;
        dirFromCenter.Normalize();
        shieldSheenDesiredPos = shield.Coords + 95f * dirFromCenter;

        dir = (shield.Coords - shield.Origin);
        dirFromCenter = dir - shield.Coords;
        dirFromCenter.Normalize();
        shieldSheen.Coords = shield.Coords + 95f * dirFromCenter;

        shieldSheenStartPos = shieldSheen.Coords;
        // Restarting sheenTime makes UpdateSheen run the 350 ms lerp again.
        sheenTime = 0f;
        runSheenTimer.Reset();
        // Later sweeps come every 6500 to 10499 ms.
        runSheenTimer.TimeLimit = random.Next(6500, 10500);
      }));
      runSheenTimer.RemoveFromWorld();

      infinity = "∞";
      int num = 20;
      numValues = new string[num];
      for (int i = 0; i < num; i++)
        numValues[i] = (i + 1).ToString();

      SetUpCurves();
    }

    private void SetUpCurves()
    {
      // Fades the shield and god rays in over 550 ms, and on completion pins the shield to full
      // white.
      ColorCurve c = new ColorCurve();
      c.AddColorKey(Color.TransparentWhite, 0f);
      c.AddColorKey(Color.White, 550f);
      fadeInCurve = new ColorCurvePlayer(c);
      fadeInCurve.Pause();
      fadeInCurve.ScriptCompletedEvent += new ScriptCompleted(() => { shield.Color = Color.White; });

      c = new ColorCurve();
      c.AddColorKey(new Color(Color.Gold, (byte)0), 0f);
      c.AddColorKey(Color.Gold, 500f);
      textFadeInCurve = new ColorCurvePlayer(c);
      textFadeInCurve.Pause();

      c = new ColorCurve();
      c.AddColorKey(Color.White, 0f);
      c.AddColorKey(Color.TransparentWhite, 500f);
      // Fades the shield, rays and counter out over 500 ms; its completion calls HideShield, so
      // the component stays enabled until this finishes.
      fadeOutCurve = new ColorCurvePlayer(c);
      fadeOutCurve.Pause();
      fadeOutCurve.ScriptCompletedEvent += new ScriptCompleted(HideShield);

      c = new ColorCurve();
      c.AddColorKey(Color.White, 0f);
      c.AddColorKey(Color.TransparentWhite, 450f);
      fadeOutShockwave = new ColorCurvePlayer(c);
      fadeOutShockwave.Pause();
      fadeOutShockwave.ScriptCompletedEvent += new ScriptCompleted(() => { shockwave.Color = Color.TransparentWhite; });

      c = new ColorCurve();
      c.AddColorKey(Color.TransparentWhite, 0f);
      c.AddColorKey(Color.White, 1000f);
      // fadeIn and fadeOut tint the particle system through EvaluateAction over 1000 ms and remove
      // themselves from the world when done; Show and Hide add them to the level, so UpdateCurves
      // does not tick them.
      fadeIn = new ColorCurvePlayer(c);
      fadeIn.EvaluateAction = new System.Action(() => { shieldSystem.Color = fadeIn.GetColor(); });
      fadeIn.ScriptCompletedEvent += new ScriptCompleted(() => { fadeIn.RemoveFromWorld(); });
      fadeIn.Pause();

      c = new ColorCurve();
      c.AddColorKey(Color.White, 0f);
      c.AddColorKey(Color.TransparentWhite, 1000f);
      fadeOut = new ColorCurvePlayer(c);
      fadeOut.EvaluateAction = new System.Action(() => { shieldSystem.Color = fadeOut.GetColor(); });
      fadeOut.ScriptCompletedEvent += new ScriptCompleted(() => { fadeOut.RemoveFromWorld(); });
      fadeOut.Pause();

      MotionScript m = new MotionScript();
      // Spins in from -270 degrees at 0.45 scale to upright at full size over 600 ms; the keys
      // capture shield.Coords as it is when this runs.
      m.AddKey(0f, shield.Coords, MathHelper.ToRadians(-270f), new Vector2(0.45f));
      m.AddKey(600f, shield.Coords, 0f, Vector2.One);

      appearScript = new MotionScriptPlayer(m);
      appearScript.Pause();
      // The countdown starts only after the appear animation ends, so those 600 ms are not counted
      // against the 20 seconds.
      appearScript.ScriptCompletedEvent += new ScriptCompleted(() =>
      {
        removePerfectHarmony.Reset();
        removePerfectHarmony.Resume();
        shockwave.Visible = true;
        fadeOutShockwave.Reset();
        fadeOutShockwave.Play();
        shockwaveScaleCurve.Reset();
        shockwaveScaleCurve.Play();
        textFadeInCurve.Reset();
        textFadeInCurve.Play();
        idleScript.Reset();
        idleScript.Play();
      });

      m = new MotionScript();
      m.AddKey(0f, shield.Coords, 0f, Vector2.One);
      // Grows the shield to 1.35 scale over 500 ms while fadeOutCurve makes it transparent.
      m.AddKey(500f, shield.Coords, 0f, new Vector2(1.35f));
      hideScript = new MotionScriptPlayer(m);
      hideScript.Pause();

      Spring s = new Spring(0f, 1.75f);
      m = new MotionScript();
      m.AddKey(0f, shield.Coords, 0f, Vector2.One);
      m.AddKey(500f, shield.Coords, 0f, new Vector2(1.1f));
      m.AddKey(1000f, shield.Coords, 0f, Vector2.One);
      // Pulses the scale 1 to 1.1 and back over one second through a Spring; UpdateCurves applies
      // it only when neither the appear nor the hide script is running.
      idleScript = new MotionScriptPlayer(m, s);
      idleScript.PlayCount = -1;
      idleScript.Pause();

      PBCurve pbc = new PBCurve();
      pbc.AddKey(new CurveKey(0f, 0f));
      pbc.AddKey(new CurveKey(450f, 0.85f));
      // Scales the shockwave ring from 0 to 0.85 over 450 ms, the same span as its fade-out.
      shockwaveScaleCurve = new PBCurvePlayer(pbc);
      shockwaveScaleCurve.Pause();
    }
    public void Show()
    {
      Visible = true;
      Enabled = true;
      // Clears the particle and ray tints first so nothing flashes at full colour before the fades
      // take over.
      shieldSystem.Color = Color.TransparentWhite;
      godRays1.Color = Color.TransparentWhite;
      godRays2.Color = Color.TransparentWhite;
      fadeIn.Reset();
      fadeIn.Play();
      fadeIn.AddToLevel(0, 0);
      fadeOutCurve.Reset();
      // Pausing fadeOutCurve and hideScript stops a hide still in progress from fighting the new
      // show.
      fadeOutCurve.Pause();
      fadeInCurve.Reset();
      fadeInCurve.Play();
      hideScript.Reset();
      hideScript.Pause();
      appearScript.Reset();
      appearScript.Play();
      timerText.TextString = (20).ToString();
      timerText.Origin = timerText.Font.MeasureString(timerText.TextString) / 2f;
      // time starts at 20 to match the "20" shown until the first counter tick.
      time = 20;
      setTimerText.Reset();
      setTimerText.Resume();
      shieldSystem.UnFreeze();
      protectedText.Show();
      // Adding the sheen timer to the level lets it run without being ticked in Update; Hide
      // removes it again.
      runSheenTimer.AddToLevel(0, 0);
    }
    
    public void Hide()
    {
      fadeInCurve.Pause();
      fadeOutCurve.Reset();
      fadeOutCurve.Play();
      appearScript.Pause();
      hideScript.Reset();
      hideScript.Play();
      setTimerText.Reset();
      // Stops the counter; the dismissal timer is not stopped here, and once the fade-out
      // completes Update returns early, so it no longer advances.
      setTimerText.Pause();
      fadeOut.Reset();
      fadeOut.Play();
      fadeOut.AddToLevel(0, 0);
      runSheenTimer.RemoveFromWorld();
    }

    private void HideShield()
    {
      // Called only when fadeOutCurve completes, which ends both Update and Draw.
      Enabled = false;
      Visible = false;
    }

    private void UpdateCurves(GameTime gameTime)
    {
      fadeInCurve.Update(gameTime);
      textFadeInCurve.Update(gameTime);
      fadeOutCurve.Update(gameTime);
      fadeOutShockwave.Update(gameTime);
      appearScript.Update(gameTime);
      hideScript.Update(gameTime);
      idleScript.Update(gameTime);
      shockwaveScaleCurve.Update(gameTime);

      // Each player's output is applied only while it is unpaused; the fade-out block comes after
      // the fade-in block, so if both run in the same frame the fade-out colour wins.
      if(!fadeInCurve.IsPaused)
      {
        shield.Color = fadeInCurve.GetColor();
        godRays1.Color = shield.Color;
        godRays2.Color = shield.Color;
      }

      if (!textFadeInCurve.IsPaused)
      {
        timerText.Color = textFadeInCurve.GetColor();
      }

      if (!fadeOutCurve.IsPaused)
      {
        shield.Color = fadeOutCurve.GetColor();
        // Keeps the counter's gold colour from textFadeInCurve and takes only the alpha from the
        // fading shield.
        timerText.Color = 
          new Color(timerText.Color, shield.Color.A);
        godRays1.Color = shield.Color;
        godRays2.Color = shield.Color;
      }
      if (!fadeOutShockwave.IsPaused)
      {
        shockwave.Color = fadeOutShockwave.GetColor();
      }
      if(!shockwaveScaleCurve.IsPaused)
      {
        shockwave.Scale = new Vector2(shockwaveScaleCurve.Evaluate());
      }
      if (!appearScript.IsPaused)
      {
        shield.Rotation = appearScript.GetRotation();
        shield.Scale = appearScript.GetScale();
      }
      if (!hideScript.IsPaused)
      {
        shield.Scale = hideScript.GetScale();
        timerText.Scale = shield.Scale;
      }

      // Without this condition the idle pulse would overwrite the appear and hide animations each
      // frame.
      if (appearScript.IsPaused && hideScript.IsPaused)
      {
        shield.Rotation = idleScript.GetRotation();
        shield.Scale = idleScript.GetScale();
        timerText.Scale = shield.Scale;
      }

    }

    private void UpdateTimerCounter()
    {
      // Reset before anything else so the next tick is a second away on both paths.
      setTimerText.Reset();
      if (element.IsGuarded)
      {
        // While guarded the counter shows infinity and returns before time is decremented, so the
        // freeze and stop ticks are delayed by the guarded span.
        timerText.TextString = infinity;
        timerText.Origin = timerText.Font.MeasureString(timerText.TextString) / 2f;
        return;
      }

      float currTime = PERFECT_HARMONY_DURATION - removePerfectHarmony.CurrentTime;
      // Truncation makes the shown value one above the whole seconds left; for example, with 4200
      // ms elapsed there are 15800 ms left, seconds is 15 and numValues[15] is "16".
      int seconds = (int)(currTime / 1000f);
      timerText.TextString = numValues[seconds];
      timerText.Origin = timerText.Font.MeasureString(timerText.TextString) / 2f;
      // With time starting at 20, the 19th unguarded tick sees time == 2 and freezes the
      // particles, and the 21st sees 0 and stops the counter.
      if (time == 0)
        setTimerText.Pause();
      else if(time == 2)
        shieldSystem.FreezeSystem();
      time--;
    }

    private void UpdateSheen(GameTime gameTime)
    {
      // Adds only the Milliseconds component of the elapsed time, which covers frames shorter than
      // a second.
      sheenTime += gameTime.ElapsedGameTime.Milliseconds;
      if (sheenTime <= 350)
      {
        // Linear sweep over 350 ms; at 175 ms the sheen is halfway between start and desired.
        // After that the sheen stays at the desired position until the next sweep.
        shieldSheen.Coords = Vector2.Lerp(shieldSheenStartPos, shieldSheenDesiredPos, sheenTime / 350f);
        shieldSheen.Scale = shield.Scale;
      }
    }

    public override void Update(GameTime gameTime)
    {
      if (!Enabled)
        return;

      // Skipping this update while guarded freezes the remaining time, which is what makes the 20
      // seconds count only unguarded time.
      if(!element.IsGuarded)
        removePerfectHarmony.Update(gameTime);
      setTimerText.Update(gameTime);
      UpdateCurves(gameTime);
      UpdateSheen(gameTime);
      // The rays turn at 35 degrees per second clockwise and 15 degrees per second the other way,
      // scaled by the frame's milliseconds.
      godRays1.Rotation += MathHelper.ToRadians(35f) * (gameTime.ElapsedGameTime.Milliseconds / 1000f);
      godRays2.Rotation -= MathHelper.ToRadians(15f) * (gameTime.ElapsedGameTime.Milliseconds / 1000f);
      godRays1.Update(gameTime);
      godRays2.Update(gameTime);
      shieldSystem.Update(gameTime);
      protectedText.Update(gameTime);
      base.Update(gameTime);
    }

    private void DrawSheen(GameTime gameTime)
    {
      Set3D();
      // First pass: with colour writes off, the outline sprite writes reference value 1 into the
      // stencil buffer wherever it is drawn.
      PBComponent.Game.GraphicsDevice.RenderState.StencilEnable = true;
      PBComponent.Game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;
      PBComponent.Game.GraphicsDevice.RenderState.ReferenceStencil = 1;
      PBComponent.Game.GraphicsDevice.RenderState.StencilPass = StencilOperation.Replace;
      PBComponent.Game.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Always;
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                        Camera.CameraPositionMatrix);
      shieldStencil.Draw(gameTime);
      spriteBatch.End();
      PBComponent.Game.GraphicsDevice.RenderState.ReferenceStencil = 1;
      PBComponent.Game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
      // Second pass: the sheen is drawn additively only where the stencil equals 1, which clips it
      // to the shield outline.
      PBComponent.Game.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
      spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None,
                        Camera.CameraPositionMatrix);
      shieldSheen.Draw(gameTime);
      spriteBatch.End();
      PBComponent.Game.GraphicsDevice.RenderState.StencilEnable = false;
      // Disabling the stencil test and clearing the buffer to 0 keeps this mask from affecting
      // later draws or the next frame's pass.
      PBComponent.Game.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);

      Unset3D();
    }

    public override void Draw(GameTime gameTime)
    {
      if (!Visible)
        return;

      // Drawn first so the ring sits behind everything else.
      if (shockwave.Visible)
      {
        spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                          Camera.CameraPositionMatrix);
        shockwave.Draw(gameTime);
        spriteBatch.End();
      }

      // Layering from back to front: particles, then the rays and the shield in one batch, then
      // the masked sheen, then the text on top.
      shieldSystem.Draw(gameTime);
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                        Camera.CameraPositionMatrix);
      godRays1.Draw(gameTime);
      godRays2.Draw(gameTime);
      shield.Draw(gameTime);
      spriteBatch.End();

      DrawSheen(gameTime);

      spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                        Camera.CameraPositionMatrix);
      timerText.Draw(gameTime);
      protectedText.Draw(gameTime);
      spriteBatch.End();
    }
  }
}
