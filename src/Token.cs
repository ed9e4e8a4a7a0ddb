/*
 * Tracks the single timed power-up currently held: its holder, a sprite index that selects the
 * effect, and a 6-second count. Each timed Init_ method first calls Dispose, which undoes the
 * previous effect and clears it, then draws the token status and records the new effect. Team
 * effects back up players' attributes before overwriting them, and the matching Dispose_ method
 * restores them. Grab ball, transport, full energy and zap team act at once without touching the
 * held state. The holder's Bit3 flag picks the team: when it is set, Team1 is the holder's own
 * side.
 */
namespace Speedball2
{
    public class Token
    {
        /// <summary>
        /// Each timed Init_ sets this to 6.
        /// </summary>
        public int _remainingSeconds;
        public int _heldSpriteIndex; // 0 = not held, 55..64 while held
        public Player _holdingPlayer;


        public Token()
        {
            _remainingSeconds = 0;
            _heldSpriteIndex = 0;
            _holdingPlayer = null;
        }

        /// <summary>
        /// Undoes the held effect. _holdingPlayer must be non-null whenever _heldSpriteIndex is
        /// non-zero. With effect = sprite − 55, sprite 57 → ReduceTeam, 58 → IncreaseTeam,
        /// 59 → Manic and 60 → SlowTeam. The other sprites only have their flag cleared.
        /// </summary>
        public void Dispose(Match match)
        {
            if (_heldSpriteIndex == 0)
                return;

            Player playerHavingInput;
            // The same flag picks the LED sprite and the input player: 88 and Team1 when set, 89
            // and Team2 otherwise.
            if (_holdingPlayer.Bit3_IsTeam1_IsElectrobounced)
            {
                match.EntityStatusLed._spriteIndex = 88;
                playerHavingInput = match.PlayerHavingInputTeam1;
            }
            else
            {
                match.EntityStatusLed._spriteIndex = 89;
                playerHavingInput = match.PlayerHavingInputTeam2;
            }
            match.DrawStatusToken(match.EntityStatusLed, playerHavingInput);

            int effect = _heldSpriteIndex - 55;
            if (effect >= 0 && effect <= 1)
            {
                // no code
            }
            else if (effect == 2)
                Dispose_ReduceTeam(match, _holdingPlayer);
            else if (effect == 3)
                Dispose_IncreaseTeam(match, _holdingPlayer);
            else if (effect == 4)
                Dispose_Manic(match, _holdingPlayer);
            else if (effect == 5)
                Dispose_SlowTeam(match, _holdingPlayer);
            else if (effect >= 6 && effect <= 15)
            {
                // no code
            }

            // Clearing the index makes a second Dispose do nothing, so every Init_ can call it
            // unconditionally.
            _heldSpriteIndex = 0;
        }

        public void Init_FreezeTeam(Match match, Entity token, Player player)
        {
            // The previous token's changes are undone before the new token's state is recorded.
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 55;
            _holdingPlayer = player;
        }

        public void Init_ReverseJoystick(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 56; // 0x38
            _holdingPlayer = player;
        }

        public void Init_ReduceTeam(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 57; // 0x39
            _holdingPlayer = player;

            // ReduceTeam targets the holder's opponents, Team2 when the flag is set and Team1
            // otherwise, and sets their values to 100.
            Player[] players;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            else
                players = match.PlayersTeam1;
            foreach (Player p in players)
                p.BackupAttributesAgrEtcAndSetValue(100);
        }

        public void Init_IncreaseTeam(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 58; // 0x3A
            _holdingPlayer = player;

            // IncreaseTeam raises the holder's own team to 250.
            Player[] players;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam1;
            else
                players = match.PlayersTeam2;
            foreach (Player p in players)
                p.BackupAttributesAgrEtcAndSetValue(250);
        }

        public void Init_Manic(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 59; // 0x3B
            _holdingPlayer = player;

            // Manic raises both teams to 250, and Dispose_Manic restores both.
            foreach (Player p in match.PlayersTeam1)
                p.BackupAttributesAgrEtcAndSetValue(250);
            foreach (Player p in match.PlayersTeam2)
                p.BackupAttributesAgrEtcAndSetValue(250);
        }

        public void Init_SlowTeam(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 60; // 0x3C
            _holdingPlayer = player;

            Player[] players;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            else
                players = match.PlayersTeam1;
            // SlowTeam changes only speed: it backs up the opponents' speed and sets it to 100.
            foreach (Player p in players)
                p.BackupAttributeSpdAndSet100();
        }

        public void Init_GrabBall(Match match, Entity token, Player player)
        {
            // The player takes the ball at once and the ball's opcodes restart at 0x5588. Held
            // state is left alone, so any timed effect stays active.
            match.EntityHoldingBall = player;

            match.EntityBall._pOpcodes = 0x5588;
            match.EntityBall._opcodeIndex = 0; // restart
            match.Bit2_IsBallInScoreMultiplier = false;
        }

        public void Init_Transport(Match match, Entity token, Player player)
        {
            Player receiver;
            // The ball passes to index 8 of the holder's own team. If that player is falling,
            // nothing happens.
            if (player.Bit3_IsTeam1_IsElectrobounced)
                receiver = match.PlayersTeam1[8];
            else
                receiver = match.PlayersTeam2[8];

            if (receiver.Bit4_IsFalling)
                return;

            match.EntityHoldingBall = receiver;

            match.EntityBall._pOpcodes = 0x5588;
            match.EntityBall._opcodeIndex = 0; // restart
            match.Bit2_IsBallInScoreMultiplier = false;
        }

        public void Init_GoalDoor(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 63; // 0x3F
            _holdingPlayer = player;
        }

        public void Init_Shield(Match match, Entity token, Player player)
        {
            Dispose(match);
            match.DrawStatusToken(token, player);
            _remainingSeconds = 6;
            _heldSpriteIndex = 64; // 0x40
            _holdingPlayer = player;
        }

        public void Init_FullEnergy(Match match, Entity token, Player player)
        {
            // Reinitializes the player's attributes and stats, leaving any held token in place.
            player.InitAttributesAndStats(match);
        }

        public void Init_ZapTeam(Match match, Entity token, Player player)
        {
            // Zap targets the opponents: Team1 by default, Team2 when the flag is set.
            Player[] players = match.PlayersTeam1;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;

            foreach (Player p in players)
            {
                // It skips players who are offscreen, who fail sub_FC24, or who are already
                // falling.
                if (p.Bit6_IsOffscreen)
                    continue;

                if (p.sub_FC24(match))
                {
                    if (p.Bit4_IsFalling)
                        continue;

                    p.sub_EEFC_HitByTackle(match, player);

                    p._opcodeIndex = 0;
                    p.Bit0_IsBusy = true;
                    p.Bit4_IsFalling = true;
                    p._pThink = 62276;
                    // The knock-back uses velocity 4, or 3 when the player's velocity was zero.
                    int velocity = 4;
                    if (p._velocityXY.IsEmpty)
                        velocity = 3;
                    p.sub_F5A8_SetOpcodesAndVelocityFromDir(24294, velocity);

                    // A zapped ball carrier drops the ball, leaving it free.
                    if (p == match.EntityHoldingBall)
                        match.EntityHoldingBall = null;
                }
            }
        }

        public void Dispose_ReduceTeam(Match match, Player player)
        {
            // Team selection matches Init_ReduceTeam for the same holder, so the same players that
            // were backed up get restored. The same holds for the other Dispose_ methods.
            Player[] players = match.PlayersTeam1;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            foreach (Player p in players)
                p.RestoreAttributesAgrEtc();
        }

        public void Dispose_IncreaseTeam(Match match, Player player)
        {
            Player[] players = match.PlayersTeam1;
            if (!player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            foreach (Player p in players)
                p.RestoreAttributesAgrEtc();
        }

        public void Dispose_Manic(Match match, Player player)
        {
            foreach (Player p in match.PlayersTeam1)
                p.RestoreAttributesAgrEtc();

            foreach (Player p in match.PlayersTeam2)
                p.RestoreAttributesAgrEtc();
        }

        public void Dispose_SlowTeam(Match match, Player player)
        {
            Player[] players = match.PlayersTeam1;
            if (player.Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            foreach (Player p in players)
                p.RestoreAttributeSpd();
        }

        int GetFunctionDispose(int index)
        {
            // Reads a 32-bit value at RAM address 0x300C plus 4 per index, so index 2 reads
            // 0x3014, mapped to its disk offset.
            int ramAddress = 0x300C + index * 4;
            return (int)Game.AtariDisk.ReadLong(Game.AtariRamToDisk(ramAddress));
        }
    }
}
