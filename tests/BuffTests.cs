/*
 * Exercises the buff manager end to end against a simulated client: each test opens a Game, sets
 * skills, known spells, mana, enchantments and inventory through ClientHost, drives the plugin by
 * clicks, hotkeys, typed commands or chat lines, and then reads the commands the plugin sent back
 * from ClientHost.Lines. Caster prepares the shared setup and Cast searches the recorded lines, so
 * the checks depend on when Lines is cleared and on waiting long enough for the manager's timed
 * work to run.
 */
using System.Linq;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class BuffTests
    {
        /// <summary>
        /// Object ids for the spawned items; they are also used as buff targets and in control
        /// names.
        /// </summary>
        const int Sword = 0x7001, Gem = 0x7002, Coat = 0x7003;

        /// <summary>A creature-enchantment caster in magic mode who knows Strength and Endurance I-IV; skill 100 makes tier II the best at 60%.</summary>
        static BuffManager Caster(Game game, params SpellName[] buffs)
        {
            // Login comes first so that the skill, spell, mana and combat settings below apply to
            // the character the manager reads.
            game.LoggedIn();
            ClientHost.SetSkill(31, TrainingType.Specialized, 100, 0);
            ClientHost.LearnSpells(2, 1328, 1329, 1330, 1349, 1350, 1351, 1352);
            ClientHost.SetVital(VitalType.CurrentMana, 100);
            ClientHost.SetCombatMode(CombatState.Magic);
            // The manager is looked up only after the character is set up, and the requested buffs
            // are enabled on whichever profile is active.
            BuffManager manager = game.Component<BuffManager>("Buffs Manager");
            foreach (SpellName buff in buffs)
                manager.ActiveProfile.GetOption(buff).Value = true;
            return manager;
        }

        static bool Cast(int spellId, int target)
        {
            // Matches one exact command line, so a cast of another tier or on another target does
            // not count.
            return ClientHost.Lines.Contains("cast " + spellId + " " + target);
        }

        [Fact]
        public void NewProfileIsActivatedAndEditedWithTabsTicksAndAddedItems()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Sword, "Sword", ObjectClass.MeleeWeapon, 0, 0, "Container=" + Game.Me);
                game.LoggedIn();
                BuffManager manager = game.Component<BuffManager>("Buffs Manager");
                OptionsPane page = game.Page("Buffs");

                // Adding a profile creates the row con1; ticking its checkbox makes that profile
                // the active one.
                Game.Click(Game.Find<Button>(page, "btnAddNew"));
                Container row = Game.Find<Container>(page, "con1");
                Game.Click(Game.Find<CheckBox>(row, "chkSelected"));
                Assert.Equal("New Profile", manager.ActiveProfile.Name);

                Game.Click(Game.Find<Label>(row, "lblName"));
                Window edit = (Window)game.Plugin.GuiManager.GetControlByName("winProfile_con1");
                Assert.True(edit.Visible);
                Game.Wait(30);
                // Per-spell rows are named by spell and target, so the Strength row for the
                // character is "conStrength_" followed by Game.Me.
                Game.Click(Game.Find<CheckBox>(Game.Find<Container>(edit, "conStrength_" + Game.Me), "chkEnabled"));
                Assert.Contains(new Buff(SpellName.Strength), manager.ActiveProfile.Buffs);

                Game.Click(Game.Find<Container>(edit, "spl_3"));
                Assert.True(Game.Find<Container>(edit, "tabContents_3").Visible);
                Assert.False(Game.Find<Container>(edit, "tabContents_0").Visible);
                // The Add button takes the current selection, so the sword must be selected first;
                // the test then expects a Heart Seeker row for the weapon and no Impenetrability
                // row.
                ClientHost.Select(Sword);
                Game.Click(Game.Find<Button>(edit, "btnAdd"));
                Assert.Contains(Sword, manager.ActiveProfile.Items);
                Assert.NotNull(Game.Find<Container>(edit, "conHeart Seeker_" + Sword));
                Assert.Null(Game.Find<Container>(edit, "conImpenetrability_" + Sword));
            }
        }

        [Fact]
        public void MaintainBuffsCastsTheBestTierOfDueBuffsAndUsesStackingGems()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Gem, "Asheron's Benediction", ObjectClass.Unknown, 0, 0, "Container=" + Game.Me);
                Caster(game, SpellName.Strength);
                OptionsPane page = game.Page("Buffs");
                Game.Click(Game.Find<CheckBox>(page, "chkUseGems"));
                Game.Click(Game.Find<CheckBox>(page, "chkEnabled"));
                // With the gem option and the manager both on, one wait is enough for the Strength
                // cast and for the gem's use command.
                Game.Wait(1100);
                Assert.True(Cast(1328, Game.Me));
                Assert.Contains("use " + Gem, ClientHost.Lines);

                // Both enchantments now have far more than 300 s left, so after clearing Lines the
                // manager should neither cast nor use anything.
                ClientHost.AddEnchantment(3810, 3600);
                ClientHost.AddEnchantment(1328, 2000);
                ClientHost.Lines.Clear();
                Game.Wait(1100);
                Assert.DoesNotContain(ClientHost.Lines, l => l.StartsWith("cast") || l.StartsWith("use"));

                // The typed command casts Strength again even though its 2000 s are not due by the
                // timer.
                ClientHost.Type("/ac+ buff");
                Game.Wait(1100);
                Assert.True(Cast(1328, Game.Me));
            }
        }

        [Fact]
        public void HotkeysCastOneBuffPauseAndStopARebuff()
        {
            using (Game game = new Game())
            {
                Caster(game, SpellName.Strength);
                ClientHost.AddEnchantment(1328, 2000);
                // Hotkey returns true when the hotkey is handled; BuffOne casts right away without
                // waiting for the loop.
                Assert.True(ClientHost.Hotkey("BuffOne"));
                Assert.True(Cast(1328, Game.Me));

                // The first PauseBuffing pauses, so the BuffAll that follows casts nothing within
                // the wait.
                ClientHost.Hotkey("PauseBuffing");
                ClientHost.Hotkey("BuffAll");
                ClientHost.Lines.Clear();
                Game.Wait(1100);
                Assert.False(Cast(1328, Game.Me));

                // The second PauseBuffing resumes; Lines was last cleared before the paused wait,
                // so a match here must be a new cast.
                ClientHost.Hotkey("PauseBuffing");
                Game.Wait(1100);
                Assert.True(Cast(1328, Game.Me));

                // StopBuffing ends the rebuff, and pressing it does not simply pause it again.
                ClientHost.Hotkey("StopBuffing");
                ClientHost.Lines.Clear();
                Game.Wait(1100);
                Assert.False(Cast(1328, Game.Me));
            }
        }

        [Fact]
        public void ItemEnchantmentIsTrackedFromItsCastLine()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Coat, "Leather Coat", ObjectClass.Armor, 0, 0, "Container=" + Game.Me);
                BuffManager manager = Caster(game);
                ClientHost.SetSkill(32, TrainingType.Specialized, 100, 0);
                ClientHost.LearnSpells(51, 1482, 1483);
                manager.ActiveProfile.AddItem(Coat);
                manager.ActiveProfile.GetOption(Coat, SpellName.Impen).Value = true;
                ClientHost.Hotkey("BuffAll");
                Game.Wait(1100);
                Assert.True(Cast(1482, Coat));

                // An item enchantment is recorded only after the cast, its chat line and the
                // completed action arrive in this order; the record is kept under "itemenchants"
                // by item id.
                ClientHost.SpellCast(1482, Coat);
                ClientHost.Chat(7, "You cast Impenetrability II on Leather Coat, surrounding it with protection.");
                ClientHost.ActionComplete();
                Assert.True(((OptionGroupList)game.Plugin.CharacterOptions["itemenchants"]).Contains(Coat.ToString()));
                ClientHost.Lines.Clear();
                Game.Wait(1100);
                Assert.False(Cast(1482, Coat));
            }
        }

        /// <summary>
        /// Casts tier II and then tier III on the coat, logs off, unloads and reloads the plugin,
        /// and logs in again; the reloaded manager must still treat Impenetrability on the coat as
        /// not due.
        /// </summary>
        [Fact]
        public void ItemEnchantmentsOfTwoTiersAreTrackedAgainAfterTheNextLogin()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Coat, "Leather Coat", ObjectClass.Armor, 0, 0, "Container=" + Game.Me);
                // Skill 150 here, against 100 in the previous test.
                Caster(game).ActiveProfile.AddItem(Coat);
                ClientHost.SetSkill(32, TrainingType.Specialized, 150, 0);
                ClientHost.LearnSpells(51, 1482, 1483);
                foreach (int spell in new[] { 1482, 1483 })
                {
                    ClientHost.SpellCast(spell, Coat);
                    ClientHost.Chat(7, "You cast Impenetrability " + (spell == 1482 ? "II" : "III") + " on Leather Coat.");
                    ClientHost.ActionComplete();
                }
                ClientHost.Logoff();
                ClientHost.Unload(game.Plugin);
                ClientHost.Load(typeof(PluginCore));
                ClientHost.Login();

                BuffManager manager = (BuffManager)PluginCore.Current["Buffs Manager"];
                manager.ActiveProfile.GetOption(Coat, SpellName.Impen).Value = true;
                Assert.False(manager.IsDue(new Buff(SpellName.Impen, Coat)));
            }
        }

        [Fact]
        public void BestTierCastOverAWeakerOneIsNotDueAgain()
        {
            using (Game game = new Game())
            {
                Caster(game, SpellName.Strength, SpellName.Endurance);
                // Strength holds a weaker tier alongside the best castable one; since the stronger
                // one covers it, the next cast goes to the missing Endurance.
                ClientHost.AddEnchantment(2, 1000);
                ClientHost.AddEnchantment(1328, 2400);
                ClientHost.Hotkey("BuffOne");
                Assert.Equal("cast 1350 " + Game.Me, ClientHost.Lines.Last());
            }
        }

        [Fact]
        public void BuffWithNothingCastableIsSkippedAndNotDue()
        {
            using (Game game = new Game())
            {
                // Coord is enabled but never learned, so BuffOne skips it and casts Strength; the
                // due count of 1 is Strength alone, which has no enchantment yet.
                BuffManager manager = Caster(game, SpellName.Coord, SpellName.Strength);
                ClientHost.Hotkey("BuffOne");
                Assert.Equal("cast 1328 " + Game.Me, ClientHost.Lines.Last());
                Assert.Equal(1, manager.BuffsDue);
            }
        }

        [Theory]
        [InlineData(1328, 2000, 0, 0, 1350)]        // a missing buff comes first
        [InlineData(2, 2000, 1350, 1000, 1328)]     // then one weaker than the best castable tier
        [InlineData(1328, 2000, 1350, 1000, 1350)]  // else the one that runs out first
        [InlineData(1328, -1, 1350, 2000, 1350)]    // a buff without a timer never
        [InlineData(1328, 200, 1350, 1000, 1328)]   // one with under 300 s left counts as missing
        public void BuffOneCastsTheNextDueBuff(int strength, int strengthLeft, int endurance, int enduranceLeft, int expected)
        {
            using (Game game = new Game())
            {
                Caster(game, SpellName.Strength, SpellName.Endurance);
                ClientHost.AddEnchantment(strength, strengthLeft);
                // An endurance value of 0 means no Endurance enchantment at all.
                if (endurance != 0)
                    ClientHost.AddEnchantment(endurance, enduranceLeft);
                ClientHost.Hotkey("BuffOne");
                Assert.Equal("cast " + expected + " " + Game.Me, ClientHost.Lines.Last());
            }
        }

        [Theory]
        [InlineData(100, 0, 100, 1328)]   // tier III is a 50% cast, under 60%
        [InlineData(300, 0, 100, 1330)]
        [InlineData(300, 0, 25, 1329)]    // tier IV needs 30 mana
        [InlineData(300, 60, 25, 1330)]   // Mana Conversion over 50 counts 30% of the cost
        [InlineData(300, 0, 4, -1)]
        [InlineData(0, 0, 100, -1)]       // skill 0 against difficulty 1 is under 50%
        public void BestSpellIsTheHighestKnownTierAffordableAndLikelyEnough(int skill, int manaConversion, int mana, int expected)
        {
            // Uses the disposable that LoggedIn returns, so no profile or manager setup runs here;
            // GetBestSpell is called directly with a 60% threshold.
            using (new Game().LoggedIn())
            {
                ClientHost.SetSkill(31, TrainingType.Specialized, skill, 0);
                ClientHost.SetSkill(16, TrainingType.Specialized, manaConversion, 0);
                ClientHost.SetSkill(33, TrainingType.Specialized, 400, 0);
                ClientHost.LearnSpells(2, 1328, 1329, 1330);
                ClientHost.SetVital(VitalType.CurrentMana, mana);
                // The result is -1 when no tier qualifies: either mana 4 pays for none, or skill 0
                // gives no tier the needed chance.
                Assert.Equal(expected, Spells.GetBestSpell(SpellName.Strength, 60));
            }
        }
    }
}
