using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RoboRancher
{
    /// <summary>
    /// This is the main logic for RoboRancher.
    /// </summary> 
    public class GameLogic : Game
    {
        /// <summary>
        /// Variables for game
        /// </summary>
        GameState gamestate;
        GameState oldgamestate;
        GraphicsDeviceManager graphics;
        SpriteBatch sprites;
        SpriteFont debugFont, dispFont;
        static Random random;
        KeyboardState oldKS;
        MouseState oldMS;
        Point mPoint;
        Vector2 mVec;
        Robot dragTar;
        Vector2 dragStart;
        Chamber dragStartCham;
        Texture2D[] bottex;
        Texture2D bgtex;
        List<Texture2D> scraptex;
        Texture2D bartex;
        Texture2D testwallw, testwalle, testfloor, progline;
        Texture2D menutex, gameovertex, helptex;
        Texture2D[] bbtex;
        List<Texture2D> weaptex;
        List<Texture2D> shottex;
        List<Texture2D> enemytex;

        private Chamber mocham = Chamber.None;
        private Robot mobot = null;

        List<Point> barlocs;
        List<Rectangle> chambers;
        Rectangle bbrect, hbrect;
        Rectangle newgamerect, helprect, exitrect;
        string[] helptips =
        {"BREED bots to change their SPEED,\nARMOR, DAMAGE, GREED & HOSTILITY",
        "Drag new bots into the EXAM\nchamber to reveal their stats",
        "Drag bots into the TEST chamber\nto fight towers and recover scrap",
        "Game ends when you have less than\ntwo bots to breed"};
        string[] gameovertips =
        {
        "Make sure to save at least two\nbots for breeding",
        "Breed your best bots, test your\nsecond best bots",
        "Regain some of a bot's cost by\ndragging it to the scrapper"};

        List<Robot> bots;
        List<Enemy> enemies;
        List<Scrap> scraps;
        List<Projectile> shots;

        // Gamestate values
        int maxscraps = 12;
        int maxenemies = 8;
        int curScrap;
        int popLimit;
        int breedcost = 2; //Must be at least 2 breeders
        int scrapreturn = 1;
        int scrapPool;
        int enemyPool;

        int testProgress;
        int spawncd, clickcd;

        float hltick;

        // Debug information
        private bool DEBUG = false;
        int frameCounter = 0;
        int fps;

        System.TimeSpan elapsedTime;

        /// <summary>
        /// Initializes an instance of [GameLogic].
        /// </summary>
        public GameLogic()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Initial function to set up game state, PRNG, and lists of important rectangles.
        /// </summary>
        protected override void Initialize()
        {
            // Start game in 'Menu' gamestate
            gamestate = GameState.Menu;

            // Get peripheral values
            oldKS = Keyboard.GetState();
            oldMS = Mouse.GetState();

            // Initialize random number generator
            random = new Random();

            // Chamber placement
            chambers = new List<Rectangle>();
            // Chamber list order must match the Chamber enum: code casts chambers.IndexOf(r) to
            // Chamber and indexes chambers[(int)bot.chamber], so index 0 is the full window, 2 is
            // breeding and 3 is holding. Reordering breaks chamber lookup everywhere.
            chambers.Add(new Rectangle(0, 0, 800, 600));
            chambers.Add(new Rectangle(25, 425, 150, 150));
            chambers.Add(new Rectangle(205, 425, 230, 150));
            chambers.Add(new Rectangle(205, 65, 230, 330));
            chambers.Add(new Rectangle(491, 25, 258, 518));
            chambers.Add(new Rectangle(75, 65, 100, 90));

            // Button placements
            bbrect = new Rectangle(320, 368, 100, 60);
            // Menu button placement
            newgamerect = new Rectangle(250, 400, 300, 50);
            helprect = new Rectangle(250, 460, 300, 50);
            exitrect = new Rectangle(250, 510, 300, 50);
            // Help button placement
            hbrect = new Rectangle(20, 60, 40, 100);
            barlocs = new List<Point>();

            popLimit = 10; //Placeholder value

            // Display cursor always despite fullscreen
            IsMouseVisible = true;
            base.Initialize();
        }

        /// <summary>
        /// Function to initialize or reset game state to starting configuration. Also spawns first robots and obstacles.
        /// </summary>
        public void NewGame()
        {
            // This blocks arena clicks for 30 updates so the menu click that started the game is
            // not also read as a drag or a breed click.
            clickcd = 30;

            curScrap = 10;

            // Reset test progress
            testProgress = 0;
            enemyPool = 0;
            scrapPool = 0;

            // Reset lists
            bots = new List<Robot>();
            scraps = new List<Scrap>();
            enemies = new List<Enemy>();
            shots = new List<Projectile>();

            // Initialize bot list
            float[] tgar = new float[5] {0.2f, 0.1f, 0.1f, 0.1f, 0.1f};
            // Index 0 is never boosted here (Next(1, 5) gives 1 to 4), so each starter gets +0.1
            // on one of the other four stats. For example, {0.2, 0.1, 0.1, 0.1, 0.1} becomes {0.2,
            // 0.2, 0.1, 0.1, 0.1} if 1 is drawn.
            tgar[random.Next(1, 5)] += 0.1f;
            bots.Add(new Robot(new Vector2(random.Next(chambers[(int)Chamber.Breeding].Left, chambers[(int)Chamber.Breeding].Right), random.Next(chambers[(int)Chamber.Breeding].Top, chambers[(int)Chamber.Breeding].Bottom)), Chamber.Breeding, tgar));
            // Starting bots are revealed up front so their stats can be shown without a trip to
            // the exam chamber.
            bots[0].identified = true;

            float[] tgar2 = new float[5] { 0.1f, 0.1f, 0.2f, 0.1f, 0.1f };
            tgar2[random.Next(1, 5)] += 0.1f;
            bots.Add(new Robot(new Vector2(random.Next(chambers[(int)Chamber.Breeding].Left, chambers[(int)Chamber.Breeding].Right), random.Next(chambers[(int)Chamber.Breeding].Top, chambers[(int)Chamber.Breeding].Bottom)), Chamber.Breeding, tgar2));
            bots[1].identified = true;

            // Spawn in some startup items
            for (int i = 0; i < 6; i++)
            {
                SpawnScrap();
            }
            // The enemy spawns off screen with clearwide set, so it starts above the visible arena
            // and scrolls in as the test advances.
            for (int i = 0; i < 1; i++)
            {
                SpawnEnemy(EType.PewTow, true);
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.ApplyChanges();

            sprites = new SpriteBatch(GraphicsDevice);

            // BEGIN TEXTURE AND FONT LOADING
            debugFont = Content.Load<SpriteFont>("font_atari10s");
            dispFont = Content.Load<SpriteFont>("font_atari24s");
            bgtex = Content.Load<Texture2D>("background_v2");
            bartex = Content.Load<Texture2D>("bar");
            bbtex = new Texture2D[3];
            bbtex[0] = Content.Load<Texture2D>("breedbut_dis");
            bbtex[1] = Content.Load<Texture2D>("breedbut_off");
            bbtex[2] = Content.Load<Texture2D>("breedbut_on");
            bottex = new Texture2D[4];
            bottex[0] = Content.Load<Texture2D>("robot_s");
            bottex[1] = Content.Load<Texture2D>("robot_w");
            bottex[2] = Content.Load<Texture2D>("robot_n");
            bottex[3] = Content.Load<Texture2D>("robot_e");
            // Test chamber
            testfloor = Content.Load<Texture2D>("test_floor");
            testwalle = Content.Load<Texture2D>("test_wall_e");
            testwallw = Content.Load<Texture2D>("test_wall_w");
            scraptex = new List<Texture2D>();
            scraptex.Add(Content.Load<Texture2D>("scrap"));
            scraptex.Add(Content.Load<Texture2D>("goldscrap"));
            progline = Content.Load<Texture2D>("progline");
            weaptex = new List<Texture2D>();
            weaptex.Add(Content.Load<Texture2D>("turret_pew"));
            shottex = new List<Texture2D>();
            shottex.Add(Content.Load<Texture2D>("shot_pew"));
            enemytex = new List<Texture2D>();
            enemytex.Add(Content.Load<Texture2D>("ph_towerbase"));
            // Menu states
            menutex = Content.Load<Texture2D>("background_menu");
            helptex = Content.Load<Texture2D>("background_help");
            gameovertex = Content.Load<Texture2D>("background_gameover");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Update function to handle logical states in game, updates coordinates of sprites and responds to input
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Update(GameTime gameTime)
        {
            // Handle global input changes every update
            UpdateInput(gameTime);

            // Update activity-specific logic
            if (gamestate == GameState.Running) // Basic game logic
            {
                // Check game-end state
                if (bots.Count < 2)
                {
                    gamestate = GameState.GameOver;
                }

                // Get testable bots
                List<Robot> testbots = bots.Where((x) => x.chamber == Chamber.Test).ToList();

                // Logic for robot AI
                foreach (Robot bot in bots)
                {
                    // Check and fire weapon
                    List<Robot> buddies = bots.Where(x => x.chamber == bot.chamber).ToList();
                    buddies.Remove(bot);
                    bot.Tick(chambers[(int)bot.chamber], buddies, enemies, scraps);
                    if (bot.fired)
                    {
                        bot.fired = false;
                        // This assumes Tick only sets fired when tarenemy has been assigned. A
                        // null target would throw here.
                        shots.Add(bot.weapon.Fire(bot.loc, bot.tarenemy.loc, true));
                        // The projectile's base damage is scaled by ten times the bot's attack
                        // stat. For example, attack 0.3 gives a multiplier of 3.
                        shots[shots.Count - 1].damage *= 10 * bot.attack;
                    }

                    // Determine if robot is pushed or falls off
                    if (bot.chamber == Chamber.Test)
                    {
                        // Row 350 is the push line, drawn as the progress line near y 334. A test
                        // bot moving above it scrolls the whole arena down by the overshoot, which
                        // keeps the bot at or below the line. The -1 means a float offset under
                        // one pixel does not trigger a scroll.
                        if (bot.loc.Y < 350 - 1)
                        {
                            int push = (int)(350 - bot.loc.Y);
                            if (push > 0)
                            {
                                // AdvanceTest moves the bots in testbots while this loop is still
                                // running over bots. That is allowed because only element fields
                                // change, not the list itself.
                                AdvanceTest(push, testbots);
                            }
                        }
                    }
                }

                // Scrap pickup logic, including scrap in bot stats
                foreach (Robot bot in testbots)
                {
                    foreach (Scrap scrap in scraps)
                    {
                        // The pickup radius is 28 pixels from centre to centre. Scrap is marked
                        // dead here and removed in the culling pass, so it cannot be counted twice
                        // in a later frame.
                        if (Vector2.Distance(scrap.loc, bot.loc) < 28)
                        {
                            curScrap += scrap.value;
                            scrap.alive = false;
                        }
                    }
                }

                // AI and structure updates in test chamber

                // Enemy AI logic
                foreach (Enemy enemy in enemies)
                {
                    enemy.Tick();
                    enemy.weapon.Tick();
                    // Enemies only aim and fire while at least one bot is in the test chamber.
                    // Otherwise only their timers tick.
                    if (testbots.Count > 0)
                    {
                        Robot target = testbots[0];
                        Vector2 torvec = Vector2.Subtract(target.loc, enemy.loc);
                        // Targeting
                        if (testbots.Count > 1)
                        {
                            foreach (Robot bot in testbots)
                            {
                                // This picks the nearest test bot. A tie keeps the earlier bot.
                                if (Vector2.Distance(bot.loc, enemy.loc) < torvec.Length())
                                {
                                    target = bot;
                                    torvec = Vector2.Subtract(target.loc, enemy.loc);
                                }
                            }
                        }
                        // Seek and destroy!!!
                        if (enemy.weapon != null)
                        {
                            enemy.weapon.angle = VectorToAngle(torvec);
                            // Fire is assumed to reset curcd. Otherwise the tower would fire on
                            // every update while in range.
                            if (enemy.weapon.curcd <= 0 && torvec.Length() < enemy.weapon.range)
                            {
                                shots.Add(enemy.weapon.Fire(enemy.loc, target.loc, false));
                            }
                        }
                    }
                }


                // Shot intersection and damage
                foreach (Projectile shot in shots)
                {
                    shot.Tick();
                    // Friendlyfire!
                    if (shot.friendly)
                    {
                        foreach (Enemy enemy in enemies)
                        {
                            // The hit radius is 16 pixels plus the shot's splash. A shot is not
                            // stopped after its first hit, so a single shot can damage several
                            // overlapping enemies in the same update.
                            if (Vector2.Distance(shot.loc, enemy.loc) < 16 + shot.splash)
                            {
                                shot.alive = false;
                                enemy.health -= shot.damage;
                                Console.WriteLine("Tower hit{0} for {1} damage!", enemy.health <= 0 ? " and killed" : "", shot.damage);
                            }
                        }
                    }
                    else
                    {
                        foreach (Robot bot in testbots)
                        {
                            if (Vector2.Distance(shot.loc, bot.loc) < 16 + shot.splash)
                            {
                                shot.alive = false;
                                // Defense calc
                                float damage = shot.damage * (1.1f - bot.defense);
                                bot.health -= damage;
                                Console.WriteLine("{0} hit{1} for {2} damage!", bot.modelname, bot.health <= 0 ? " and killed" : "", damage);

                                // Chance to be provoked and attack enemy
                                double prob = random.NextDouble();
                                // Provocation chance is hostility plus 0.5, so any hostility of
                                // 0.5 or more always provokes.
                                if (prob < (bot.hostility + 0.5))
                                {
                                    Console.WriteLine("Provoked attack!");
                                    bot.Target(enemies);
                                    bot.act = Behavior.Attack;
                                }
                            }
                        }
                    }
                }

                // Scrap out of bounds, unalive culling
                for (int i = enemies.Count - 1; i >= 0; i--)
                {
                    if (enemies[i].health <= 0)
                    {
                        enemies[i].alive = false;
                        scraps.Add(new Scrap(SType.Plain, Vector2.Add(enemies[i].loc, new Vector2(0, 32))));
                    }
                    if (!enemies[i].alive) enemies.RemoveAt(i);
                }
                for (int i = scraps.Count - 1; i >= 0; i--)
                {
                    if (!scraps[i].alive) scraps.RemoveAt(i);
                }
                // Dead bots are removed outright without dropping scrap. This is the only place a
                // bot's health causes its removal.
                for (int i = bots.Count - 1; i >= 0; i--)
                {
                    if (bots[i].health <= 0)
                    {
                        bots.RemoveAt(i);
                    }
                }
                for (int i = shots.Count - 1; i >= 0; i--)
                {
                    if (!shots[i].alive) shots.RemoveAt(i);
                }
                // End running game logic

                // Manage timing variables
                elapsedTime += gameTime.ElapsedGameTime;
                // The counter is reset by subtraction rather than to zero, so any time left over
                // carries into the next second.
                if (elapsedTime > TimeSpan.FromSeconds(1))
                {
                    elapsedTime -= TimeSpan.FromSeconds(1);
                    fps = frameCounter;
                    frameCounter = 0;
                }

                base.Update(gameTime);
            }
            else if (gamestate == GameState.Menu)
            {
                return;
            }
            else if (gamestate == GameState.Help)
            {
                return;
            }
            else if (gamestate == GameState.GameOver)
            {

            }
        }

        /// <summary>
        /// Function to poll keyboard and mouse (movement and button) events
        /// </summary>
        public void UpdateInput(GameTime gameTime)
        {
            // Click cooldown (so as to not double-click)
            if (clickcd > 0) clickcd--;

            // Sample peripheral states
            KeyboardState newKS = Keyboard.GetState();
            MouseState newMS = Mouse.GetState();
            mPoint = new Point(newMS.X, newMS.Y);
            mVec = new Vector2(newMS.X, newMS.Y);

            if (gamestate == GameState.Running)
            {
                #region Keyboard
                // Displays help menu
                if ((newKS.IsKeyDown(Keys.Escape) && oldKS.IsKeyUp(Keys.Escape)) || (newKS.IsKeyDown(Keys.F1) && oldKS.IsKeyUp(Keys.F1)))
                {
                    oldgamestate = GameState.Running;
                    gamestate = GameState.Help;
                }
                #endregion
                #region Mouse
                // No hover or drag update happens outside the window or during the cooldown, so a
                // dragged bot stays where it was last placed until the cursor returns.
                if (GraphicsDevice.Viewport.Bounds.Contains(mPoint) && clickcd == 0)
                {
                    // Update dragged items
                    if (dragTar != null)
                    {
                        dragTar.loc = mVec;
                    }
                    // Check for robot clicking & dragging
                    foreach (Rectangle r in chambers)
                    {
                        // Later matches overwrite earlier ones, so the full-window rectangle at
                        // index 0 only wins when no smaller chamber contains the cursor. mocham
                        // keeps its previous value if the cursor is in no rectangle.
                        if (r.Contains(mPoint)) mocham = (Chamber)chambers.IndexOf(r);
                    }
                    if (dragTar == null)
                    {
                        // Prevent purposeless stat displays on invalid bots
                        mobot = null;
                        // Loop through list of robots with copy to prevent concurrency errors
                        List<Robot> copy = bots.Where(x => x.chamber == mocham).ToList();
                        foreach (Robot bot in copy)
                        {
                            if (bot.rect.Contains(mPoint))
                            {
                                // Make sure we display current robot's stats
                                mobot = bot;
                                // Make sure robots don't move into untintended chambers purely from an update
                                if (mocham != Chamber.Test)
                                {
                                    // Hovering freezes a bot outside the test chamber so it does
                                    // not wander away from the cursor before it can be clicked.
                                    mobot.act = Behavior.Stop;
                                    mobot.actcd = 10;
                                }
                            }
                        }
                    }
                    else
                    {
                        mobot = dragTar;
                    }
                    // Left button down and transitions
                    if (newMS.LeftButton == ButtonState.Pressed && oldMS.LeftButton == ButtonState.Released)
                    {
                        Console.WriteLine("Clicked at {0}, {1}", mPoint.X, mPoint.Y);
                        // Bots in the test chamber can only be dragged in DEBUG. A hovered bot
                        // takes priority over the help and breed buttons.
                        if (mobot != null && (mocham != Chamber.Test || DEBUG)) // Dragging not allowed in test chamber UNLESS DEBUG
                            StartDrag(mobot);
                        else if (hbrect.Contains(mPoint))
                        {
                            oldgamestate = GameState.Running;
                            gamestate = GameState.Help;
                        }
                        // Check buttons
                        else if (bbrect.Contains(mPoint))
                        {
                            // Need to retrieve a list of all bots in the breeding chamber
                            if (curScrap >= breedcost && bots.Count < popLimit && bots.Where(x => x.chamber == Chamber.Breeding).ToList().Count >= 2)
                            {
                                // Pick two bots from the breed chamber randomly
                                List<Robot> breeders = bots.Where(x => x.chamber == Chamber.Breeding).ToList();
                                Robot bot1 = breeders[random.Next(breeders.Count)];
                                // bot1 is removed from the local copy so the two parents are
                                // always different bots.
                                breeders.Remove(bot1);
                                Robot bot2 = breeders[random.Next(breeders.Count)];
                                // Spawn new bot and move them to the holding pen
                                bots.Add(Breed(bot1, bot2));
                                curScrap -= breedcost;
                            }
                        }
                    }
                    // Left button up and transitions
                    else if (newMS.LeftButton == ButtonState.Released && oldMS.LeftButton == ButtonState.Pressed)
                    {
                        if (dragTar != null) StopDrag();
                    }
                    // Right button down and transitions
                    if (newMS.RightButton == ButtonState.Pressed && oldMS.RightButton == ButtonState.Released)
                    {
                        // DEBUG Bot spawning
                        if (DEBUG && mocham != Chamber.None && mocham != Chamber.Shred && bots.Count < popLimit)
                        {
                            Console.WriteLine("Spawning new bot in " + mocham);
                            float[] tgar = new float[5] { 1, 1, 1, 1, 1 };
                            bots.Add(new Robot(mVec, mocham, tgar));
                            // This only logs the count. The newly added bot is found as the last
                            // element.
                            List<Robot> neighbors = bots.Where(x => x.chamber == bots[bots.Count - 1].chamber).ToList();
                            neighbors.Remove(bots[bots.Count - 1]);
                            Console.WriteLine("This bot has {0} buddies.", neighbors.Count);
                        }
                    }
                }
                #endregion
            }
            else if (gamestate == GameState.Menu)
            {
                if (GraphicsDevice.Viewport.Bounds.Contains(mPoint))
                {
                    // Left button down and transitions
                    if (newMS.LeftButton == ButtonState.Pressed && oldMS.LeftButton == ButtonState.Released)
                    {
                        if (newgamerect.Contains(mPoint))
                        {
                            NewGame();
                            gamestate = GameState.Running;
                        }
                        else if (helprect.Contains(mPoint))
                        {
                            oldgamestate = GameState.Menu;
                            gamestate = GameState.Help;
                        }
                        else if (exitrect.Contains(mPoint))
                        {
                            Exit();
                        }
                    }
                }
            }
            else if (gamestate == GameState.Help)
            {
                #region Keyboard
                // Displays help menu
                if ((newKS.IsKeyDown(Keys.Escape) && oldKS.IsKeyUp(Keys.Escape)) || (newKS.IsKeyDown(Keys.F1) && oldKS.IsKeyUp(Keys.F1)))
                {
                    // Leaving help returns to whichever state opened it, either the menu or the
                    // running game.
                    gamestate = oldgamestate;
                    oldgamestate = GameState.Help;
                }
                #endregion
                #region Mouse
                if (GraphicsDevice.Viewport.Bounds.Contains(mPoint))
                {
                    // Left button down and transitions
                    if (newMS.LeftButton == ButtonState.Pressed && oldMS.LeftButton == ButtonState.Released)
                    {
                        // Setting the cooldown here stops the click that closes help from also
                        // registering in the arena.
                        clickcd = 30;
                        gamestate = oldgamestate;
                        oldgamestate = GameState.Help;
                    }
                }
                #endregion
            }
            else if (gamestate == GameState.GameOver)
            {
                #region Keyboard
                // Returns to main menu
                if (newKS.IsKeyDown(Keys.Escape) && oldKS.IsKeyUp(Keys.Escape))
                {
                    gamestate = GameState.Menu;
                }
                #endregion
                #region Mouse
                if (GraphicsDevice.Viewport.Bounds.Contains(mPoint))
                {
                    // Left button down and transitions
                    if (newMS.LeftButton == ButtonState.Pressed && oldMS.LeftButton == ButtonState.Released)
                    {
                        gamestate = GameState.Menu;
                    }
                }
                #endregion
            }


            // Update input tracking
            oldKS = newKS;
            oldMS = newMS;
        }

        /// <summary>
        /// Function used to begin drag for robot sprites
        /// </summary>
        /// <param name="target">The robot object to drag</param>
        public void StartDrag(Robot target)
        {
            dragTar = target;
            dragStart = target.loc;
            // dragStartCham is the chamber the cursor was over, which for a bot hovered and then
            // clicked is the bot's own chamber. It is used to restore the bot after an invalid
            // drop.
            dragStartCham = mocham;
            target.act = Behavior.Stop;
            target.actcd = 0;
            target.loc = mVec;
            // Chamber.None takes the bot out of every chamber query, so it is not ticked with
            // neighbours or counted as a breeder or tester while dragged.
            target.chamber = Chamber.None;
        }

        /// <summary>
        /// Function used to end drag for robot sprites
        /// </summary>
        public void StopDrag()
        {
            if (mocham == Chamber.Holding)
            {
                Console.WriteLine("Dropped in Holding Chamber");
                dragTar.loc = mVec;
                dragTar.chamber = mocham;
            }
            else if (mocham == Chamber.Breeding)
            {
                Console.WriteLine("Dropped in Breeding Chamber");
                dragTar.loc = mVec;
                dragTar.chamber = mocham;
            }
            else if (mocham == Chamber.Exam)
            {
                // Make sure only one bot is able to be examined at a time.
                List<Robot> rushhour = bots.Where(x => x.chamber == Chamber.Exam).ToList();
                // Only one bot may be in exam. The one already there is sent to a random point in
                // holding, chamber 3.
                if (rushhour.Count != 0)
                {
                    // Force the bot in the chamber to move to the holding area
                    Console.WriteLine("Get out of there, buddy!");
                    Vector2 nvec = new Vector2(random.Next(chambers[(int)Chamber.Holding].Left, chambers[(int)Chamber.Holding].Right), random.Next(chambers[(int)Chamber.Holding].Top, chambers[(int)Chamber.Holding].Bottom));
                    rushhour[0].chamber = Chamber.Holding;
                    rushhour[0].loc = nvec;
                    rushhour[0].actcd = 1;
                }
                // Move the dragged bot in
                Console.WriteLine("Dropped in Exam Chamber");
                dragTar.loc = mVec;
                dragTar.chamber = mocham;
                dragTar.identified = true;
            }
            else if (mocham == Chamber.Test && mPoint.Y >= 350 && bots.Count > 2 && bots.Where(x => x.chamber == Chamber.Test).ToList().Count < 1)
            {
                Console.WriteLine("Dropped in Test Chamber");
                dragTar.loc = mVec;
                dragTar.chamber = mocham;
            }
            else if (mocham == Chamber.Shred)
            {
                Console.WriteLine("Shredding the lil' guy!");
                // A shredded bot is removed from bots, and only scrapreturn (1) of the breed cost
                // of 2 comes back.
                bots.Remove(dragTar);
                curScrap += scrapreturn;
            }
            // Invalid drop locations
            else
            {
                Console.WriteLine("Invalid drop location.");
                // The dragged bot goes back to its exact starting location and chamber.
                dragTar.loc = dragStart;
                dragTar.chamber = dragStartCham;
            }
            // actcd is set even on a shredded bot, which is harmless since it is no longer in
            // bots.
            dragTar.actcd = 1;
            dragTar = null;
        }

        /// <summary>
        /// Function to update test chamber context
        /// </summary>
        /// <param name="progress">Agmount to progress game</param>
        /// <param name="testbots">List of bots currently in the test chamber</param>
        public void AdvanceTest(int progress, List<Robot> testbots)
        {
            // Move bots and other sprites
            testProgress += progress;
            foreach (Robot bot in testbots)
            {
                bot.loc.Y += progress;
                bot.fixRect();
                // Check for forced retreat from test chamber
                if (bot.loc.Y > 590) bot.health = 0;
            }
            foreach (Enemy enemy in enemies)
            {
                enemy.loc.Y += progress;
                enemy.fixRect();
                // Cull objects off screen
                if (enemy.loc.Y > 590) enemy.alive = false;
            }
            foreach (Scrap scrap in scraps)
            {
                scrap.loc.Y += progress;
                scrap.fixRect();
                // Cull objects off screen
                if (scrap.loc.Y > 590) scrap.alive = false;
            }
            foreach (Projectile shot in shots)
            {
                shot.loc.Y += progress;
                // Cull objects off screen
                if (shot.loc.Y > 600) shot.alive = false;
            }

            // Pools grow by the scroll distance plus a bonus that rises with total progress. For
            // example, at testProgress 1500 each advance adds progress + 10 to the enemy pool and
            // progress + 5 to the scrap pool.
            enemyPool += progress + (int)Math.Floor((double)testProgress / 150);
            scrapPool += progress + (int)Math.Floor((double)testProgress / 300);
            spawncd -= progress;
            // spawncd is floored at -32, so a long stretch without spawns cannot build up a large
            // credit. Each spawn adds 16 and blocks further spawns once it exceeds 32.
            if (spawncd < -32) spawncd = -32;
            // RANDOM ENEMY SPAWNING
            if (spawncd <= 32 && enemies.Count < maxenemies)
            {
                if (enemyPool > 500)
                {
                    if (random.NextDouble() < 0.05)
                    {
                        // A failed placement returns cost 0, so the pool is only drained by spawns
                        // that succeed.
                        enemyPool -= SpawnEnemy(EType.PewTow, true);
                    }
                }
            }
            // RANDOM SCRAP SPAWNING
            if (spawncd <= 32 && scraps.Count < maxscraps)
            {
                if (scrapPool > 600)
                {
                    if (random.NextDouble() < 0.05)
                    {
                        scrapPool -= SpawnScrap(SType.Gold, true);
                    }
                }
                // Gold is checked first. When the pool is over 600, one update can try both a gold
                // and a plain spawn.
                if (scrapPool > 300)
                {
                    if (random.NextDouble() < 0.03)
                    {
                        scrapPool -= SpawnScrap(SType.Plain, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new robot based on its two parents.
        /// </summary>
        /// <param name="bot1">First parent</param>
        /// <param name="bot2">Second parent</param>
        /// <returns>Child robot</returns>
        public Robot Breed(Robot bot1, Robot bot2)
        {
            Console.WriteLine("Breeding {0} with {1}...", bot1.modelname, bot2.modelname);
            float[] vals = new float[5];
            // Blend robot properties randomly
            for (int i = 0; i < 5; i++)
            {
                float val1, val2;
                if (bot1.rna[i] < bot2.rna[i])
                {
                    val1 = bot1.rna[i];
                    val2 = bot2.rna[i] - bot1.rna[i];
                }
                else
                {
                    val1 = bot2.rna[i];
                    val2 = bot1.rna[i] - bot2.rna[i];
                }
                vals[i] = val1 + (float)(random.NextDouble() * val2 * 1.1);

                Console.WriteLine("{0} is between {1} and {2}", bot1.rna[i], bot2.rna[i], vals[i]);
            }
            // Randomly intensify or debilitate two properties (one now, one min)
            vals[random.Next(5)] *= 0.9f;
            if (vals[0] < 0.1f) vals[0] = 0.1f;
            vals[random.Next(5)] += 0.1f;
            for (int i = 0; i < 5; i++)
            {
                // Max cleanup
                if (vals[i] > 1.0f) vals[i] = 1.0f;
            }
            // Place in the holding chamber
            Vector2 randpoint = new Vector2(random.Next(chambers[(int)Chamber.Holding].Left, chambers[(int)Chamber.Holding].Right), random.Next(chambers[(int)Chamber.Holding].Top, chambers[(int)Chamber.Holding].Bottom));
            return new Robot(randpoint, Chamber.Holding, vals);
        }

        /// <summary>
        /// Spawns a random enemy
        /// </summary>
        /// <param name="etype">Type of enemy to spawn</param>
        /// <param name="offscreen">Whether or not enemy can be placed in vision if true</param>
        public int SpawnEnemy(EType etype = EType.PewTow, bool offscreen = false)
        {
            // The cooldown is charged even when placement fails.
            spawncd += 16;
            Vector2 result = RandTestSq(offscreen, true);
            // A zero X is the failure marker from RandTestSq. Real cells have X of at least 476 +
            // 32, so a real cell is never mistaken for failure.
            if (result.X != 0F)
            {
                enemies.Add(new Enemy(etype, result));
                Console.WriteLine("Spawning enemy ({0}) {1} at {2}", etype, offscreen ? "just off screen" : "on screen", result);
                return enemies[enemies.Count - 1].cost;
            }
            else return 0;
        }

        /// <summary>
        /// Spawns a random scrap
        /// </summary>
        /// <param name="stype">Type of scrap to spawn</param>
        /// <param name="offscreen">Whether or not scrap can be placed in vision if true</param>
        public int SpawnScrap(SType stype = SType.Plain, bool offscreen = false)
        {
            spawncd += 16;
            Vector2 result = RandTestSq(offscreen, false);
            if (result.X != 0F)
            {
                scraps.Add(new Scrap(stype, result));
                Console.WriteLine("Spawning some {0} scrap {1} at {2}", stype, offscreen ? "just off screen" : "on screen", result);
                return scraps[scraps.Count - 1].cost;
            }
            else return 0;
        }

        /// <summary>
        /// Return a new valid cell in test chamber.
        /// </summary>
        /// <param name="offscreen">Whether or not cell can be placed in vision if true</param>
        /// <param name="clearwide">Whether or not neighboring cells are guaranteed to be clear if true</param>
        /// <param name="attempt">Internal attempt limit</param>
        /// <returns></returns>
        public Vector2 RandTestSq(bool offscreen = false, bool clearwide = false, int attempt = 0)
        {
            // After ten rerolls this gives up and returns (0, 0), which callers treat as failure.
            if (attempt > 10) return new Vector2(0, 0);
            Vector2 ret;
            if (offscreen)
            {
                // Columns 1 to 8 give X from 508 to 732. The off-screen Y sits one row above the
                // top, aligned to the scroll offset so spawns line up with the floor tiles.
                ret = new Vector2(476 + (random.Next(1, 9) * 32), -60 + (testProgress % 32));
            }
            else
            {
                ret = new Vector2(476 + (random.Next(1, 9) * 32), 4 + (testProgress % 32) + (random.Next(1, 10) * 32));
            }

            Rectangle r;
            // clearwide checks a 96-pixel square, about three cells, instead of only the cell
            // itself, so towers are kept apart from other objects.
            if (clearwide) r = new Rectangle((int)ret.X - 48, (int)ret.Y - 48, 96, 96);
            else r = new Rectangle((int)ret.X - 16, (int)ret.Y - 16, 32, 32);
            foreach (Enemy e in enemies)
            {
                if (r.Contains(new Point((int)e.loc.X, (int)e.loc.Y)))
                {
                    Console.WriteLine("Space ({0}) too close to enemy, rerolling (attempt {1})...", ret, attempt);
                    // The reroll result replaces ret, but the loop keeps checking the old
                    // rectangle r. A later hit may reroll again.
                    ret = RandTestSq(offscreen, clearwide, attempt + 1);
                }
            }
            foreach (Scrap s in scraps)
            {
                if (r.Contains(new Point((int)s.loc.X, (int)s.loc.Y)))
                {
                    Console.WriteLine("Space ({0}) too close to scrap, rerolling (attempt {1})...", ret, attempt);
                    ret = RandTestSq(offscreen, clearwide, attempt + 1);
                }
            }

            return ret;
        }

        /// <summary>
        /// Convert unit vectors to radian values (NORTH is 0)
        /// </summary>
        /// <param name="vector">Unit vector to convert</param>
        /// <returns>Value in radians</returns>
        public float VectorToAngle(Vector2 vector)
        {
            // X and -Y are swapped from the usual Atan2 order so that 0 points up the screen and
            // angles grow clockwise, matching sprite rotation. The input does not need to be unit
            // length.
            float ret = (float)Math.Atan2(vector.X, -vector.Y);
            return ret;
        }

        /// <summary>
        /// Main draw function for displaying bot, obstacles, and UI elements.
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);


            // Convenient tick function for flashing text
            hltick += .05f;
            // hltick wraps at π, so sin stays from 0 to 1 and the green channel pulses between 0.5
            // and 1.
            if (hltick > Math.PI) hltick -= (float)Math.PI;
            Color sine = new Color(.5f, .5f + .5f * (float)Math.Sin(hltick), .5f);

            sprites.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise);

            if (gamestate == GameState.Running)
            {
                /* Robot examine UI */
                List<Robot> examiner = bots.Where(x => x.chamber == Chamber.Exam).ToList();
                ExamMode mode = ExamMode.None;
                // Compare mode needs a bot in exam and an identified hovered bot elsewhere. The
                // hovered bar is red when its stat is below the examined bot's and green when
                // above.
                if (examiner.Count > 0 && mobot != null && mobot.identified && mocham != Chamber.Exam) mode = ExamMode.Compare;
                else if (examiner.Count > 0) mode = ExamMode.Exambot;
                else if (mobot != null && mobot.identified) mode = ExamMode.Mobot;
                else if (mobot != null) mode = ExamMode.Unknown;

                // Draw compare two bot stat bars
                if (mode == ExamMode.Compare)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Color mBarCol;
                        if (mobot.rna[i] < examiner[0].rna[i]) mBarCol = Color.Red;
                        else if (mobot.rna[i] > examiner[0].rna[i]) mBarCol = Color.LimeGreen;
                        else mBarCol = Color.SkyBlue;
                        DrawMiniBar(sprites, 211 + (40 * i), 60, 176, mobot.rna[i], mBarCol);
                        DrawMiniBar(sprites, 227 + (40 * i), 60, 176, examiner[0].rna[i], Color.SkyBlue);
                    }
                }
                // Draw single bot stat bars
                else if (mode == ExamMode.Exambot)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        DrawBar(sprites, 215 + (40 * i), 60, 176, examiner[0].rna[i], Color.SkyBlue);
                    }
                }
                // Draw single bot stat bars
                else if (mode == ExamMode.Mobot)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        DrawBar(sprites, 215 + (40 * i), 60, 176, mobot.rna[i], Color.SkyBlue);
                    }
                }

                



                /* Pop UI */
                DrawBar(sprites, 24, 240, 436, (float)bots.Count / popLimit, Color.ForestGreen);

                // Test chamber visuals
                Point scrad = new Point(476 - 16, -12 + (testProgress % 32));
                for (int i = 0; i < 19; i++)
                {
                    sprites.Draw(testwallw, new Rectangle(scrad.X, 32 * i + scrad.Y, 32, 32), Color.White);
                    sprites.Draw(testwalle, new Rectangle(scrad.X + 288, 32 * i + scrad.Y, 32, 32), Color.White);
                }
                for (int j = 1; j < 9; j++)
                {
                    for (int i = 0; i < 19; i++)
                    {
                        sprites.Draw(testfloor, new Rectangle(32 * j + scrad.X, 32 * i + scrad.Y, 32, 32), Color.White);
                    }
                }
                sprites.Draw(progline, new Rectangle(493, 334, 254, 3), Color.White);

                // Alien obstacle display
                foreach (Scrap scrap in scraps)
                {
                    sprites.Draw(scraptex[(int)scrap.stype], scrap.rect, Color.White);
                }
                foreach (Enemy enemy in enemies)
                {
                    // enemytex, weaptex, scraptex and shottex are indexed by enum value, and each
                    // list has one or two textures loaded, so new enum values need matching
                    // textures loaded in the same order.
                    sprites.Draw(enemytex[(int)enemy.etype], enemy.rect, Color.White);
                    // Segmented rendering for weapon & ammo
                    if (enemy.weapon != null && (enemy.weapon.wtype == WType.PewPew || enemy.weapon.wtype == WType.Beam || enemy.weapon.wtype == WType.Zap))
                    {
                        sprites.Draw(weaptex[(int)enemy.weapon.wtype], enemy.loc, null, Color.White, enemy.weapon.angle, enemy.weapon.center, 2f, SpriteEffects.None, 0f);
                    }
                }

                // Transparent grid layout overlay
                sprites.Draw(bgtex, new Rectangle(0, 0, 800, 600), Color.White);

                // Breeding UI
                List<Robot> breeders = bots.Where(x => x.chamber == Chamber.Breeding).ToList();
                // The button is drawn disabled whenever there are fewer than two breeders. Scrap
                // and the population limit are not checked here.
                if (breeders.Count < 2) sprites.Draw(bbtex[0], bbrect, Color.White);
                else sprites.Draw(bbtex[bbrect.Contains(mPoint) ? 2 : 1], bbrect, Color.White);

                // Display industrial robots
                foreach (Robot bot in bots)
                {
                    sprites.Draw(bottex[(int)bot.face], bot.rect, bot.identified ? Color.White : Color.CornflowerBlue);
                    // Segmented rendering for weapon & ammo
                    if (bot.weapon != null && (bot.weapon.wtype == WType.PewPew || bot.weapon.wtype == WType.Beam || bot.weapon.wtype == WType.Zap))
                    {
                        sprites.Draw(weaptex[(int)bot.weapon.wtype], bot.loc, null, bot.identified ? Color.White : Color.CornflowerBlue, bot.weapon.angle, bot.weapon.center, 2f, SpriteEffects.None, 0f);
                    }
                    if (!bot.identified) sprites.DrawString(debugFont, "?", new Vector2(bot.rect.Left + 10, bot.rect.Top + 7), sine);
                }
                foreach (Projectile shot in shots)
                {
                    sprites.Draw(shottex[(int)shot.ptype], shot.loc, null, Color.White, shot.angle, shot.center, 2f, SpriteEffects.None, 0f);
                }

                // Displays distance travelled in run
                string elapsed = (testProgress/16).ToString() + "m";
                sprites.DrawString(dispFont, elapsed, new Vector2(770 - dispFont.MeasureString(elapsed).X, 546), Color.Lime);

                sprites.Draw(bottex[3], new Rectangle(200, 20, 32, 32), Color.White);
                sprites.Draw(scraptex[0], new Rectangle(50, 20, 32, 32), Color.White);

                // Display for scrap amount fluctuations
                if (dragTar != null && mocham == Chamber.Shred) sprites.DrawString(dispFont, (curScrap + scrapreturn).ToString(), new Vector2(90, 20), Color.LimeGreen);
                else if (bbrect.Contains(mPoint)) sprites.DrawString(dispFont, (curScrap - breedcost).ToString(), new Vector2(90, 20), Color.Red);
                else sprites.DrawString(dispFont, curScrap.ToString(), new Vector2(90, 20), Color.WhiteSmoke);

                // User-readable bot identity display
                if (mode == ExamMode.Compare)
                {
                    sprites.DrawString(debugFont, "(cursor) " + mobot.modelname, new Vector2(15, 170), Color.WhiteSmoke);
                    sprites.DrawString(debugFont, " (exam)  " + examiner[0].modelname, new Vector2(15, 190), Color.WhiteSmoke);
                }
                else if (mode == ExamMode.Exambot)
                {
                    sprites.DrawString(dispFont, examiner[0].modelname, new Vector2(7, 170), Color.WhiteSmoke);
                }
                else if (mode == ExamMode.Mobot)
                {
                    sprites.DrawString(dispFont, mobot.modelname, new Vector2(7, 170), Color.WhiteSmoke);
                }
                    else if (mode == ExamMode.Unknown)
                {
                    sprites.DrawString(dispFont, "???", new Vector2(7, 170), Color.WhiteSmoke);
                }
            }


            // Menu state drawing logic
            else if (gamestate == GameState.Menu)
            {
                sprites.Draw(menutex, new Rectangle(0, 0, 800, 600), Color.White);
            }
            else if (gamestate == GameState.Help)
            {
                sprites.Draw(helptex, new Rectangle(0, 0, 800, 600), Color.White);
                for (int i = 0; i < helptips.Length; i++)
                {
                    sprites.DrawString(dispFont, helptips[i], new Vector2(20, 200 + 80 * i), Color.WhiteSmoke);
                }
            }
            else if (gamestate == GameState.GameOver)
            {
                sprites.Draw(gameovertex, new Rectangle(0, 0, 800, 600), Color.White);
                for (int i = 0; i < gameovertips.Length; i++)
                {
                    sprites.DrawString(dispFont, gameovertips[i], new Vector2(20, 300 + 80 * i), Color.WhiteSmoke);
                }
            }

            if(DEBUG && gamestate == GameState.Running)
            { // DEBUG drawing
                // FPS display
                string fields = String.Format(
                    "FPS: {0} Chamr: {1} Bots: {2} EPool: {3} SPool: {4} E's: {5} S's: {6} Sp CD: {7}", 
                    fps, mocham, bots.Count, enemyPool, scrapPool, enemies.Count, scraps.Count, spawncd);
                var position = new Vector2(20, 5);
                sprites.DrawString(debugFont, fields, position, Color.White);
            }

            // END TEST RENDERING
            sprites.End();

            // Count frames for FPS
            frameCounter++;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Function to display progress bars. Can be tinted.
        /// </summary>
        /// <param name="sprites">SpriteBatch to use</param>
        /// <param name="topy">Y-Coordinate on game window</param>
        /// <param name="leftx">Leftmost edge X-Coordinate</param>
        /// <param name="rightx">Rightmost edge X-Coordinate</param>
        /// <param name="prog">Progress percentage as float between 0.00 and 1.00</param>
        /// <param name="drawcol">Tint color</param>
        public void DrawBar(SpriteBatch sprites, int topy, int leftx, int rightx, float prog, Color drawcol)
        {
            // The bar width is the span times prog, with no clamping. For example, span 176 and
            // prog 0.5 gives 88 pixels.
            int progx = (int)((rightx - leftx) * prog);
            sprites.Draw(bartex, new Rectangle(leftx, topy, progx, 32), drawcol);
        }

        /// <summary>
        /// Function to display progress bars of half width. Can be tinted.
        /// </summary>
        /// <param name="sprites">SpriteBatch to use</param>
        /// <param name="topy">Y-Coordinate on game window</param>
        /// <param name="leftx">Leftmost edge X-Coordinate</param>
        /// <param name="rightx">Rightmost edge X-Coordinate</param>
        /// <param name="prog">Progress percentage as float between 0.00 and 1.00</param>
        /// <param name="drawcol">Tint color</param>
        public void DrawMiniBar(SpriteBatch sprites, int topy, int leftx, int rightx, float prog, Color drawcol)
        {
            int progx = (int)((rightx - leftx) * prog);
            sprites.Draw(bartex, new Rectangle(leftx, topy, progx, 16), drawcol);
        }
    }
}
