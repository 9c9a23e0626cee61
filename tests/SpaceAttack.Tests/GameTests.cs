/*
 * Each test gets a fresh Game1 from the constructor, which rebinds MonoGame's main-thread id,
 * keeps the platform object and pumps one frame. Dispose releases that game before the next test,
 * so with serial runs only one game is alive. Get and Set reach Game1 fields by name. Frame pumps
 * SDL events and runs a whole frame, while Call runs Update or Draw alone. Keys are injected by
 * editing Keyboard's static key list; clicks go through xdotool, and ClickAt pumps frames until
 * the game's mouse state shows the press.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Only one Game may live at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceAttack.Tests
{
    /// <summary>
    /// Each test drives the real Game1 frame by frame under a display (Xvfb) and reads its
    /// private state by reflection. The mouse is the X server's pointer, moved with xdotool.
    /// </summary>
    public class GameTests : IDisposable
    {
        /// <summary>
        /// Covers instance, static, public and private members, so one lookup also finds statics
        /// such as Keyboard._keys and _mainThreadId.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Game1 game;
        /// <summary>
        /// MonoGame's platform object, used to pump SDL events and to read whether the game is
        /// exiting.
        /// </summary>
        readonly object platform;

        // The keys held down, as SDL's key events leave them for Keyboard.GetState; each game has its own list.
        static List<Keys> PressedKeys => (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null);

        public GameTests()
        {
            // MonoGame takes the thread that first touched it as its UI thread; each test may run on another.
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", Any)
                .SetValue(null, Environment.CurrentManagedThreadId);
            game = new Game1();
            platform = typeof(Game).GetField("Platform", Any).GetValue(game);
            // Running one frame before any test brings up the window, back buffer and content that
            // StartShowsTheMenuWithContentLoaded checks.
            Frame();
        }

        public void Dispose() => game.Dispose();

        /// <summary>
        /// GetField returns null for a misspelt name, so a wrong name fails the test with a
        /// NullReferenceException.
        /// </summary>
        T Get<T>(string name) => (T)typeof(Game1).GetField(name, Any).GetValue(game);
        void Set(string name, object value) => typeof(Game1).GetField(name, Any).SetValue(game, value);
        /// <summary>
        /// The new GameTime carries zero elapsed time, and no SDL events are pumped, so input comes
        /// only from PressedKeys or from fields set beforehand.
        /// </summary>
        void Call(string method) => typeof(Game1).GetMethod(method, Any).Invoke(game, new object[] { new GameTime() });
        /// <summary>
        /// Returns the game's live list, so tests can add, clear and inspect missiles in place.
        /// </summary>
        LinkedList<Vector2> Missiles => Get<LinkedList<Vector2>>("Vet_Miss");

        void Frame()
        {
            // Handles pending SDL events first; without this, xdotool's pointer moves and clicks
            // never reach the game's input state.
            platform.GetType().GetMethod("SdlRunLoop", Any).Invoke(platform, null);
            game.RunOneFrame();
        }

        static void Xdotool(string args)
        {
            // Waiting for xdotool to exit ensures the pointer has moved before frames are pumped.
            using (var process = Process.Start("xdotool", args)) process.WaitForExit();
        }

        void ClickAt(int x, int y)
        {
            Rectangle window = game.Window.ClientBounds;
            // ClientBounds is in screen coordinates, so game coordinates are offset by the
            // window's position.
            Xdotool($"mousemove {window.X + x} {window.Y + y} mousedown 1");
            // The press reaches the game once SDL has seen the pointer enter its window.
            var clock = Stopwatch.StartNew();
            // Runs at least one frame and gives up after five seconds, so a lost press makes an
            // assertion fail rather than hang the test.
            do Frame();
            while (Get<MouseState>("My_Mouse").LeftButton != ButtonState.Pressed && clock.ElapsedMilliseconds < 5000);
            // Releases the button so a later ClickAt presses it anew.
            Xdotool("mouseup 1");
        }

        void Play()
        {
            Set("Show_Menu", false);
            // A Num_Miss of 1 keeps the next Update from spawning a missile, unlike the 0 set in
            // MissileFallsFromTheShip, so only missiles a test adds are present.
            Set("Num_Miss", 1);
        }

        [Fact]
        public void StartShowsTheMenuWithContentLoaded()
        {
            Assert.Equal("SpaceAttack", game.Window.Title);
            Assert.Equal(1024, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(768, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            foreach (var texture in new[] { "Img_Nave", "Img_Miss", "Img_Sfondo", "Img_Inizio", "Img_Uscita", "Img_Mouse" })
                Assert.NotNull(Get<Texture2D>(texture));
            Assert.NotNull(Get<SpriteFont>("spr_fon"));
            Assert.NotNull(Get<SpriteFont>("spriteFont"));
            Assert.True(Get<bool>("Show_Menu"));
        }

        [Fact]
        public void ClickOnStartBoxBeginsPlayAndClickElsewhereDoesNot()
        {
            ClickAt(300, 240);
            Assert.True(Get<bool>("Show_Menu"));
            ClickAt(500, 240);
            Assert.False(Get<bool>("Show_Menu"));
        }

        [Fact]
        public void ClickOnExitBoxEndsTheGame()
        {
            ClickAt(500, 340);
            // _isExiting is a count, so any value above zero means Exit was requested.
            Assert.True((int)platform.GetType().GetField("_isExiting", Any).GetValue(platform) > 0);
        }

        [Fact]
        public void EscapeShowsTheMenuAndFreezesPlay()
        {
            Play();
            Missiles.AddLast(new Vector2(100, 100));
            PressedKeys.Add(Keys.Escape);
            Frame();
            // Clearing after one frame keeps Escape from being seen as still held in later frames.
            PressedKeys.Clear();
            Assert.True(Get<bool>("Show_Menu"));
            var frozen = Missiles.ToList();
            PressedKeys.Add(Keys.Right);
            Frame();
            Assert.Equal(frozen, Missiles.ToList());
            // The ship stays at its starting place even though Right was held.
            Assert.Equal(new Vector2(450, 660), Get<Vector2>("Nave"));
        }

        [Fact]
        public void ArrowsMoveTheShipWithinTheScreen()
        {
            Play();
            PressedKeys.Add(Keys.Right);
            Call("Update");
            Assert.Equal(455, Get<Vector2>("Nave").X);
            Set("Nave", new Vector2(878, 660));
            Call("Update");
            // From 878, a 5-pixel step would reach 883, but the ship stops at 880.
            Assert.Equal(1024 - 144, Get<Vector2>("Nave").X);
            PressedKeys.Clear();
            PressedKeys.Add(Keys.Left);
            Call("Update");
            Assert.Equal(875, Get<Vector2>("Nave").X);
            Set("Nave", new Vector2(3, 660));
            Call("Update");
            // From 3, a 5-pixel step to the left would reach -2, but the ship stops at 1.
            Assert.Equal(1, Get<Vector2>("Nave").X);
        }

        [Fact]
        public void MissileFallsFromTheShipAndScoresWhenDodged()
        {
            Play();
            Set("Num_Miss", 0);
            Call("Update");
            // The missile appears at the ship's x plus 45. Its y steps of 2 and then 5 match 10
            // divided by Vel_Miss.
            Assert.Equal(new Vector2(495, 10 / 5f), Missiles.Single());
            Set("Vel_Miss", 2f);
            Call("Update");
            Assert.Equal(new Vector2(495, 2 + 10 / 2f), Missiles.Single());
            Missiles.Clear();
            // A missile below y 700 is removed, and Punti and Rit each rise by 1.
            Missiles.AddLast(new Vector2(100, 701));
            Call("Update");
            Assert.Empty(Missiles);
            Assert.Equal(1, Get<int>("Punti"));
            Assert.Equal(1, Get<int>("Rit"));
        }

        [Fact]
        public void MissileOnTheShipCostsALifeAndScoresNothing()
        {
            Play();
            Missiles.AddLast(new Vector2(450 + 90, 660));
            Missiles.AddLast(new Vector2(450 + 45, 660));
            Call("Update");
            Assert.Equal(2, Get<int>("vite"));
            Assert.Equal(0, Get<int>("Punti"));
            // The missile at the ship's x plus 45 hits and is removed; the one at plus 90 misses
            // and falls 2.
            Assert.Equal(new Vector2(540, 662), Missiles.Single());
        }

        [Fact]
        public void TenDodgedMissilesRaiseTheDifficultyDownToTheFloor()
        {
            Play();
            Set("Rit", 10);
            Call("Update");
            Assert.Equal(4f, Get<float>("Vel_Miss"));
            // When Rit reaches 10, Vel_Miss drops from 5 to 4, Ritarda_Miss becomes 65 and Rit is
            // reset.
            Assert.Equal(65, Get<int>("Ritarda_Miss"));
            Assert.Equal(0, Get<int>("Rit"));
            Set("Vel_Miss", 1f);
            Set("Rit", 10);
            Call("Update");
            // At 1, Vel_Miss stays at 1 while Ritarda_Miss still changes, here to 25.
            Assert.Equal(1f, Get<float>("Vel_Miss"));
            Assert.Equal(25, Get<int>("Ritarda_Miss"));
        }

        [Fact]
        public void GameOverKeepsTheBestScoreAndResetsToTheMenu()
        {
            Play();
            Set("highscore", 3);
            Set("Punti", 7);
            Set("vite", 0);
            Set("Nave", new Vector2(600, 660));
            Missiles.AddLast(new Vector2(100, 100));
            // Draw handles game over at zero lives: it keeps the higher score and resets missiles,
            // lives, score, ship and menu.
            Call("Draw");
            Assert.Equal(7, Get<int>("highscore"));
            Assert.Empty(Missiles);
            Assert.Equal(3, Get<int>("vite"));
            Assert.Equal(0, Get<int>("Punti"));
            Assert.Equal(new Vector2(450, 660), Get<Vector2>("Nave"));
            Assert.True(Get<bool>("Show_Menu"));
            Set("Punti", 2);
            Set("vite", 0);
            Call("Draw");
            // The lower score of 2 leaves the high score at 7.
            Assert.Equal(7, Get<int>("highscore"));
        }
    }
}
