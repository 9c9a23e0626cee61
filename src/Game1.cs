using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SpaceAttack
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        //Classe per gestire la grafica
        GraphicsDeviceManager graphics;

        #region descrizione variabili
        //Oggetto per gestire il font
        SpriteFont spr_fon;

        //Classe per disegnare un oggetto
        SpriteBatch spriteBatch;

        //Texture2d sono vettori di pixel
        Texture2D Img_Nave, Img_Miss, Img_Sfondo, Img_Inizio, Img_Uscita, Img_Mouse;

        //Posizioni della nave, del missile e dello sfondo
        Vector2 Nave = new Vector2(450, 660);
        Vector2 Miss = new Vector2(0, 0);
        Vector2 Sfondo = new Vector2(0, 0);

        //Generatore casuale per un numero intero tra 0 e max
        Random randomizer = new Random();

        //Creazione di un array di missili e di aria di stelle nello sfondo
        LinkedList<Vector2> Vet_Miss = new LinkedList<Vector2>();
        LinkedList<Vector2> Vet_Stelle = new LinkedList<Vector2>();

        //Controlla la visualizzazione del missile
        int Num_Miss = 0;

        //Controlla l'inizio del gioco
        bool Show_Menu=true;

        //Punteggio, contatore della difficolta', vite e record
        int Punti = 0, Rit = 0, vite=3, highscore=0;

        //Font
        SpriteFont spriteFont;

        //Mouse
        MouseState My_Mouse;

        //Variabili per la velocita' dei missili
        int Ritarda_Miss = 70;
        float Vel_Miss = 5;
        #endregion

        public Game1()
        {
            //Inizializzione
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            //inizializzazione del titolo, dello schermo per l'avvio e della grafica
            // These 1024x768 sizes are the basis for the ship clamp, the star range and the menu
            // hit boxes.
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();
            this.Window.Title = "SpaceAttack";
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            //Creazione degli oggeti texture2d e assegnazione dei file di immagine
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Img_Nave = Content.Load<Texture2D>("ship");
            Img_Miss = Content.Load<Texture2D>("shot");
            Img_Sfondo = Content.Load<Texture2D>("bg");
            Img_Inizio = Content.Load<Texture2D>("start");
            Img_Mouse = Content.Load<Texture2D>("mouse");
            Img_Uscita = Content.Load<Texture2D>("exit");

            //Caricamento dei font
            spr_fon = Content.Load<SpriteFont>("spr_fon");
            spriteFont = Content.Load<SpriteFont>("spriteFont");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //Movimento delle stelle nello sfondo
            if (Vet_Stelle.Count > 15) Vet_Stelle.RemoveFirst();
            // The list holds at most 16 stars. The oldest is dropped before a new random one is
            // added, so the stars flicker rather than move.
            Vet_Stelle.AddLast(new Vector2(randomizer.Next(1000), randomizer.Next(700)));

            //premere esc per mostrare il menu
            if (Keyboard.GetState().IsKeyDown(Keys.Escape)) Show_Menu = true;

            // Ship, missiles, collisions and difficulty only advance while the menu is hidden. The
            // stars keep changing every frame either way.
            if (!Show_Menu)
            {
                //movimentazione della nave
                if (Keyboard.GetState().IsKeyDown(Keys.Right)) Nave.X += 5;
                if (Keyboard.GetState().IsKeyDown(Keys.Left)) Nave.X -= 5;

                //inizio e attraversamento del missile e azioni 
                if (Num_Miss == 0)
                {
                    // The new missile starts 45 pixels right of the ship's left edge, which is the
                    // middle of the 90-wide hit box, so each missile aims at where the ship is
                    // now.
                    Miss.X = Nave.X + 45;
                    Miss.Y = 0;
                    Vet_Miss.AddLast(Miss);
                    Num_Miss = 1;
                }
                // The counter counts frames from 1 up to Ritarda_Miss and then drops to 0. A new
                // missile therefore spawns every Ritarda_Miss frames: every 70 frames at the
                // start, and every 25 at the floor.
                if (Num_Miss > 0) Num_Miss++;
                if (Num_Miss >= Ritarda_Miss) Num_Miss = 0;

                //aumento difficolta'
                if(Rit==10)
                {
                    // Every 10 dodged missiles, the fall gets faster and the spawn gap shrinks by
                    // 5 frames. Starting from 5 and 70, this gives 4/65, 3/60, 2/55, 1/50, then
                    // 0/45.
                    Vel_Miss -=1;
                    Ritarda_Miss -= 5;
                    Rit = 0;
                }

                //Se la velocita' e' 0, generare una nuova ondata di difficolta'
                if(Vel_Miss <= 0)
                {
                    // When Vel_Miss reaches 0, the next step would divide by zero in MoveMiss.
                    // Clamping to 1 keeps the fall at 10 pixels per frame, and the spawn gap is
                    // set to 25 frames.
                    Vel_Miss  = 1;
                    Ritarda_Miss = 25;
                }

                //Controllare se il missile colpisce la navicella e muovere il missile sotto (difficolta')
                ControlloCollis();
                MoveMiss(gameTime);
            }
            else//esegue la funzioe del menu
            {
                //creazione della tabella del mouse
                My_Mouse = Mouse.GetState();

                //iniziare la funzione del mouse nei menu
                if (My_Mouse.LeftButton == ButtonState.Pressed)
                {
                    //INIZIO: se il mouse viene cliccato all'interno dei quadrati specificati sopra, allora eseguire la sua funzione

                    if (My_Mouse.X > 400 && My_Mouse.X < 681 && My_Mouse.Y > 200 && My_Mouse.Y < 285)
                    {
                        //entrare nel gioco 
                        Show_Menu = false;   
                    }
                    // This box matches the exit image drawn at (400, 300), and the box above
                    // matches the start image at (400, 200). They share the same 281x85 bounds, so
                    // if the images move, these numbers must move too.
                    if (My_Mouse.X > 400 && My_Mouse.X < 681 && My_Mouse.Y > 300 && My_Mouse.Y < 385)
                    {
                        //partita finita
                        this.Exit();
                    }
                    //FINE
                }
            }

            base.Update(gameTime);
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            //riempire il background di nero
            GraphicsDevice.Clear(Color.Black);

            //iniziare la creazione delle texture 2d
            spriteBatch.Begin();

            //disegnare lo sfondo
            spriteBatch.Draw(Img_Sfondo, Sfondo, Color.Wheat);

            //disegnare la nave
            spriteBatch.Draw(Img_Nave, Nave, Color.White);

            //disegnare le stelle
            for (int i = 0; i < Vet_Stelle.Count; i++)
                spriteBatch.DrawString(spr_fon, "*", Vet_Stelle.ElementAt(i), Color.White, 0, new Vector2(10, 14), randomizer.Next(100)/100f, SpriteEffects.None, 1);

            //mostrare la quantita' di navicelle
            if (vite > 0) spriteBatch.DrawString(spriteFont, "Navi: "+vite.ToString(), new Vector2(50, 50), Color.Red);
            // The game-over check lives in Draw, not Update. The best score is saved before
            // ResetGame sets Punti back to zero, so this order must hold.
            if (vite <= 0)
            {
                spriteBatch.DrawString(spriteFont, "Navi: GAME OVER", new Vector2(50, 50), Color.Red);
                // The best score is kept only in memory and is lost when the game exits.
                if (Punti > highscore) highscore = Punti;
                ResetGame();
            }

            //mostrare il punteggio
            spriteBatch.DrawString(spriteFont, "Punteggio: "+Punti.ToString(), new Vector2(50, 70), Color.Red);

            //mostrare l'highscore
            spriteBatch.DrawString(spriteFont, "Highscore: "+highscore.ToString(), new Vector2(50, 90), Color.Red);

            //Creazione delle stelle
            for (int i = 0; i < Vet_Stelle.Count; i++)
                spriteBatch.DrawString(spriteFont, "*", Vet_Stelle.ElementAt(i), Color.White, 0, new Vector2(10, 14), randomizer.Next(100) / 100f, SpriteEffects.None, 1);

            //disegnare i missili
            foreach (Vector2 miss in Vet_Miss) spriteBatch.Draw(Img_Miss, miss, Color.White);

            //disegnare il menu
            if (Show_Menu)
            {
                //disegnare le scritte
                spriteBatch.DrawString(spr_fon, "Usare le frecce direzionali per muovere l'astronave", new Vector2(250, 550), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                // spr_fon draws at layer depth 1. Because SpriteBatch.Begin uses deferred sorting,
                // draws appear in call order, and depth has no effect.
                spriteBatch.DrawString(spr_fon, "Per iniziare a giocare cliccare con il mouse su inizio gioco", new Vector2(250, 600), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                
                //disegnare le texture 2d
                spriteBatch.Draw(Img_Inizio, new Vector2(400, 200), Color.White);
                spriteBatch.Draw(Img_Uscita, new Vector2(400, 300), Color.White);
                
                //disegnare IL CURSORE del mouse
                spriteBatch.Draw(Img_Mouse, new Vector2(My_Mouse.X,My_Mouse.Y), Color.White);
            }

            //finire la creazione delle texture
            spriteBatch.End();
            base.Draw(gameTime);
        }

        #region Collisioni
        void ControlloCollis()
        {
            //Non far uscire la navicella dai bordi
            if(Nave.X <=0) Nave.X = 1;
            // The right limit is 1024-143, which keeps the ship inside the 1024-wide back buffer.
            // That limit depends on the ship sprite's width.
            if (Nave.X >= 1024-143) Nave.X = 1024-144;

            //Trattare le collisioni della nave e dello sfondo
            for (int i = 0; i < Vet_Miss.Count; i++)
            {
                //Missile colpisce lo sfondo
                if (Vet_Miss.ElementAt(i).Y > 700)
                {
                    // Remove by value drops the first node equal to this position. The loop index
                    // is not stepped back, so the missile that slides into slot i is skipped this
                    // frame and checked on the next one.
                    Vet_Miss.Remove(Vet_Miss.ElementAt(i));
                    Rit++;
                    Punti++;
                }
                else
                {
                    //Collisione missile sulla nave
                    if (Vet_Miss.ElementAt(i).X > Nave.X && Vet_Miss.ElementAt(i).X < Nave.X + 90
                        && Vet_Miss.ElementAt(i).Y > Nave.Y - 40 && Vet_Miss.ElementAt(i).Y < Nave.Y + 30)
                    {
                        // The hit missile is removed here, so it can cost only one life. It never
                        // reaches the bottom, so it scores no point and does not count toward Rit.
                        Vet_Miss.Remove(Vet_Miss.ElementAt(i));
                        vite--;
                    }
                }
            }
        }
        #endregion

        #region movimentazione missili
        /// <summary>
        /// Muove il missile nello schermo
        /// </summary>
        void MoveMiss(GameTime gameTime)
        {
            //trova il missile corrispondente
            //rimuove il missile e lo muove verso il basso
            for (int i = 0; i < Vet_Miss.Count; i++)
            {
                // ElementAt walks the linked list from the head, so this loop costs quadratic time
                // in the number of missiles. Each missile is removed and then re-added at the
                // front, so the order flips every frame.
                Vector2 temp = Vet_Miss.ElementAt(i);
                Vet_Miss.Remove(temp); 
                // Each pass adds 10 / Vel_Miss pixels: 2 at the starting speed of 5, 5 at 2, and
                // 10 at the floor of 1. Lowering Vel_Miss therefore makes missiles fall faster.
                temp.Y = temp.Y + 10 / Vel_Miss;
                Vet_Miss.AddFirst(temp);
            }
        }
        #endregion

        #region Reset partita
        void ResetGame()
        {
            //Cancellare tutti i missili
            Vet_Miss.Clear();

            //Resettare le variabili
            vite = 3;
            Punti = 0;
            // The ship goes back to its starting spot, and the difficulty to its starting values.
            Nave = new Vector2(450, 660);
            Vel_Miss = 5;
            Ritarda_Miss = 70;
            Rit = 0;

            //Mostrare il menu
            Show_Menu = true;
        }
        #endregion
    }
}
