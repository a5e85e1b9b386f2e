-- Tables of the statistics database that the Vertica data and report services read, as their
-- own SQL names them, created in PostgreSQL (which stands in for Vertica). Names are unquoted,
-- so they fold to lower case as the services' unquoted names do. Safe to run again.

-- Vertica's ISNULL(a, b) is COALESCE(a, b), also where a and b are of different numeric types.
DROP FUNCTION IF EXISTS ISNULL(anyelement, anyelement);
CREATE OR REPLACE FUNCTION ISNULL(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE SQL IMMUTABLE AS 'SELECT COALESCE($1, $2)';
-- Vertica's IFNULL(a, b) is the same.
DROP FUNCTION IF EXISTS IFNULL(anyelement, anyelement);
CREATE OR REPLACE FUNCTION IFNULL(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE SQL IMMUTABLE AS 'SELECT COALESCE($1, $2)';
-- Vertica's DATE(n) is day n counted from 0001-01-01 as day 1.
CREATE OR REPLACE FUNCTION DATE(BIGINT) RETURNS DATE
    LANGUAGE SQL IMMUTABLE AS 'SELECT DATE ''0001-01-01'' + ($1 - 1)::INTEGER';
-- Vertica's TIMESTAMPADD(part, n, t) adds n of the date part ('ss' for second) to t; the Vertica
-- client quotes a bare date part.
CREATE OR REPLACE FUNCTION TIMESTAMPADD(datepart TEXT, BIGINT, TIMESTAMP) RETURNS TIMESTAMP LANGUAGE SQL IMMUTABLE AS
    'SELECT $3 + $2 * (''1 '' || CASE lower($1) WHEN ''ss'' THEN ''second'' ELSE $1 END)::INTERVAL';
-- Vertica's DATEDIFF(part, a, b) counts the boundaries of the date part crossed from a to b (a
-- week starts on Monday); TIMESTAMPDIFF is the same.
CREATE OR REPLACE FUNCTION DATEDIFF(datepart TEXT, TIMESTAMP, TIMESTAMP) RETURNS BIGINT LANGUAGE SQL IMMUTABLE AS
    'SELECT CASE lower($1) WHEN ''year'' THEN (EXTRACT(YEAR FROM $3) - EXTRACT(YEAR FROM $2))::BIGINT
        WHEN ''month'' THEN ((EXTRACT(YEAR FROM $3) - EXTRACT(YEAR FROM $2)) * 12 + EXTRACT(MONTH FROM $3) - EXTRACT(MONTH FROM $2))::BIGINT
        ELSE ((EXTRACT(EPOCH FROM DATE_TRUNC($1, $3)) - EXTRACT(EPOCH FROM DATE_TRUNC($1, $2)))
            / EXTRACT(EPOCH FROM (''1 '' || $1)::INTERVAL))::BIGINT END';
CREATE OR REPLACE FUNCTION TIMESTAMPDIFF(datepart TEXT, TIMESTAMP, TIMESTAMP) RETURNS BIGINT
    LANGUAGE SQL IMMUTABLE AS 'SELECT DATEDIFF($1, $2, $3)';
-- Vertica's PERCENTILE_DISC(p) WITHIN GROUP (ORDER BY e) OVER (...) is the first e in order whose
-- cumulative distribution reaches p; the Vertica client writes it PERCENTILE_DISC_OVER(p, e) OVER
-- (...), an aggregate whose state holds p and then the values that are not null.
CREATE OR REPLACE FUNCTION PERCENTILE_DISC_ADD(DOUBLE PRECISION[], DOUBLE PRECISION, DOUBLE PRECISION)
    RETURNS DOUBLE PRECISION[] LANGUAGE SQL IMMUTABLE AS
    'SELECT CASE WHEN $3 IS NULL THEN $1 ELSE COALESCE($1, ARRAY[$2]) || $3 END';
CREATE OR REPLACE FUNCTION PERCENTILE_DISC_PICK(DOUBLE PRECISION[]) RETURNS DOUBLE PRECISION
    LANGUAGE SQL IMMUTABLE AS 'SELECT (SELECT ARRAY_AGG(v ORDER BY v) FROM UNNEST($1[2:]) v)
        [GREATEST(1, CEIL($1[1]::NUMERIC * (ARRAY_LENGTH($1, 1) - 1)))::INTEGER]';
CREATE OR REPLACE AGGREGATE PERCENTILE_DISC_OVER(DOUBLE PRECISION, DOUBLE PRECISION) (
    SFUNC = PERCENTILE_DISC_ADD, STYPE = DOUBLE PRECISION[], FINALFUNC = PERCENTILE_DISC_PICK);

-- Social club accounts, clans and countries (Conversion.SocialClubSchema).
CREATE SCHEMA IF NOT EXISTS socialclub;
CREATE TABLE IF NOT EXISTS socialclub.PlayerAccount (
    AccountId BIGINT NOT NULL, PlatformId INTEGER NOT NULL, UserId BIGINT, UserName VARCHAR(64),
    SolvitraId BIGINT, CreatedDate TIMESTAMP, LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.SolvitraAccount (
    SolvitraId BIGINT NOT NULL, Nickname VARCHAR(64), CountryCode VARCHAR(8), CreatedDate TIMESTAMP,
    LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.ClanDesc (
    Id BIGINT NOT NULL, Name VARCHAR(128), LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.ClanMembers (
    Id BIGINT NOT NULL, ClanId BIGINT NOT NULL, SolvitraId BIGINT, LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.Country (
    Name VARCHAR(128), Code VARCHAR(8));

-- User-generated missions (Conversion.UGCSchema).
CREATE SCHEMA IF NOT EXISTS ugc;
CREATE TABLE IF NOT EXISTS ugc.gta5mission_metadata (
    PublicContentId VARCHAR(64) NOT NULL, ContentId VARCHAR(64), RootContentId VARCHAR(64),
    ContentName VARCHAR(256), Description VARCHAR(1024), PlatformId INTEGER, UserId BIGINT,
    CategoryId INTEGER, Data_Gen_Type INTEGER, Data_Gen_Subtype INTEGER, Data_Gen_StartX DOUBLE PRECISION,
    Data_Gen_StartY DOUBLE PRECISION, Data_Gen_StartZ DOUBLE PRECISION, Version INTEGER,
    CreatedDate TIMESTAMP, UpdatedDate TIMESTAMP, PublishedDate TIMESTAMP);
-- Their average ratings.
CREATE TABLE IF NOT EXISTS ugc.gta5mission_StatsByContentId (
    ContentId VARCHAR(64) NOT NULL, RatingAverage DOUBLE PRECISION, UpdatedDate TIMESTAMP);

-- Telemetry, one schema per platform (Conversion.PlatformToSchema).
DO $$
DECLARE s TEXT;
BEGIN
    FOREACH s IN ARRAY ARRAY['gta5_ps3', 'gta5_xbox360', 'gta5_sc', 'gta5_win'] LOOP
        EXECUTE format('CREATE SCHEMA IF NOT EXISTS %I', s);
        -- One row per telemetry submission: build version (ver), level (lvl), match id (mid), the
        -- gamer's account, session, multiplayer character (mp) and character slot (cid).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_header (
            SubmissionId BIGINT NOT NULL, ver INTEGER, lvl BIGINT, mid BIGINT, DateTime TIMESTAMP,
            AccountId BIGINT, SessionId BIGINT, mp INTEGER, cid INTEGER)', s);
        -- Frame samples: position (x, y, z), frame rate (fps), update/draw/gpu times (ut, dt, gt),
        -- index, gbuffer index, object and drawcall counts (idx, gidx, oc, dcc), cutscene hash
        -- (cut), the cutscene's frame, total frames and concat section (cuf, ctf, ccc), automated
        -- test number (au), game paused (gp) and loading screen (ls) flags, the game's hour of day
        -- (th) and the mission checkpoint (chk).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_DRAW_LISTS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, build BIGINT, au INTEGER,
            x DOUBLE PRECISION, y DOUBLE PRECISION, z DOUBLE PRECISION, fps DOUBLE PRECISION, ut DOUBLE PRECISION,
            dt DOUBLE PRECISION, gt DOUBLE PRECISION, idx BIGINT, gidx BIGINT, oc BIGINT, dcc BIGINT,
            cut BIGINT, cuf BIGINT, ctf BIGINT, ccc BIGINT, gp INTEGER, ls INTEGER, th INTEGER, chk VARCHAR(128))', s);
        -- Memory shortfall samples: position (x, y), physical and virtual shortfall (msf, vsf).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_HEATMAP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, x DOUBLE PRECISION, y DOUBLE PRECISION,
            msf DOUBLE PRECISION, vsf DOUBLE PRECISION)', s);
        -- Physics shape test cost samples: position (x, y) and the minimum, maximum and average cost.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_SHAPETEST_COST (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, x DOUBLE PRECISION, y DOUBLE PRECISION,
            min DOUBLE PRECISION, max DOUBLE PRECISION, avg DOUBLE PRECISION)', s);
        -- Asset pools: build config hash (build), mission hash (m); per pool its name hash (n)
        -- and peak (p).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_POOL (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT, m BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_POOL_POOLS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, n BIGINT, p BIGINT)', s);
        -- Memory stores: per store its name hash and peak, used and free memory.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_STORE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_STORE_STORE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, name BIGINT,
            peak BIGINT, used BIGINT, free BIGINT)', s);
        -- Skeleton counts per mission: vehicles (v), peds (p), objects (o), buildings (b), total (t).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_SKELETON (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, build BIGINT, m BIGINT,
            v BIGINT, p BIGINT, o BIGINT, b BIGINT, t BIGINT)', s);
        -- Memory usage per mission; per resource its name hash and used, free and peak memory.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_USAGE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT, m BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_USAGE_USAGE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, name BIGINT,
            used BIGINT, free BIGINT, peak BIGINT)', s);
        -- Profile stats: one row per stat value a gamer's profile held at LastUpdated, the
        -- integer or the float value set.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.ProfileStats (
            PlayerAccountId BIGINT, GamerHandle VARCHAR(64), StatId BIGINT, StatName VARCHAR(128),
            IntegerValue BIGINT, FloatValue DOUBLE PRECISION, LastUpdated TIMESTAMP)', s);
        -- Game events, each with its submission and time.
        -- Missions passed or failed: mission name, each character's cash, a replay flag, the
        -- result (r: 0 failed, 1 passed) and the time spent (ts).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_MISSION_OVER (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, name VARCHAR(128),
            CashMichael BIGINT, CashFranklin BIGINT, CashTrevor BIGINT, Replay BOOLEAN, r INTEGER, ts BIGINT)', s);
        -- Each character's skills at a mission.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_CHARACTER_SKILLS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, MissionName VARCHAR(128),
            MichaelSpecialAbility INTEGER, MichaelStamina INTEGER, MichaelShooting INTEGER,
            MichaelStrength INTEGER, MichaelStealth INTEGER, MichaelFlying INTEGER, MichaelDriving INTEGER,
            MichaelLungCapacity INTEGER, FranklinSpecialAbility INTEGER, FranklinStamina INTEGER,
            FranklinShooting INTEGER, FranklinStrength INTEGER, FranklinStealth INTEGER,
            FranklinFlying INTEGER, FranklinDriving INTEGER, FranklinLungCapacity INTEGER,
            TrevorSpecialAbility INTEGER, TrevorStamina INTEGER, TrevorShooting INTEGER,
            TrevorStrength INTEGER, TrevorStealth INTEGER, TrevorFlying INTEGER, TrevorDriving INTEGER,
            TrevorLungCapacity INTEGER)', s);
        -- Freemode ambient missions: hold ups and impromptu races.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_HOLD_UP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_RACE_TO_POINT (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP)', s);
        -- Bets on a job: amount and the share taken as commission.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_TELLAVO_BET (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT,
            Commission DOUBLE PRECISION)', s);
        -- Jobs (matches) played: the user-generated mission, match type, race type and result,
        -- duration, XP, and the winning bet's wager and winnings.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_JOB (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, PublicContentId VARCHAR(64),
            MatchType INTEGER, RaceType INTEGER, Result INTEGER, MatchDuration BIGINT, XP BIGINT,
            WinningBetWagerAmount BIGINT, BetWinnings BIGINT)', s);
        -- Injuries and deaths: time since spawn (st) and position.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_INJURED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, st BIGINT,
            x DOUBLE PRECISION, y DOUBLE PRECISION, z DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_DEATH (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP)', s);
        -- Single player cheats used (name), wanted levels reached, vehicle hash (name) and
        -- distance driven, websites (id hash) and time spent on them, ranks reached.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_SP_CHEAT (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, name VARCHAR(128))', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_WANTED_LEVEL (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, wantedlvl INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_VEHICLE_DIST_DRIVEN (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, name BIGINT,
            dist DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_WEBSITE_VISITED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, id BIGINT, Duration BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_RANK_UP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Rank INTEGER,
            PlayingTime BIGINT, TotalCashEarned BIGINT)', s);
        -- Shop purchases: item hash (id), the item it was bought for and amount paid (as).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_SHOP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, id BIGINT,
            ExtraItemHash BIGINT, "as" BIGINT)', s);
        -- Online cash: earnings by action, to the bank or not; spending by action, from the bank
        -- or not; cash given to another user; allotted, recouped and purchased cash; XP awarded.
        -- Each with the playing time (ms) and the match it was in.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_EARN (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Action VARCHAR(64),
            Amount BIGINT, ToBank INTEGER, PlayingTime BIGINT, MatchId BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_EARN_JOB (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, mid VARCHAR(64))', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_SPEND (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Action VARCHAR(64),
            Amount BIGINT, FromBank INTEGER, PlayingTime BIGINT, MatchId BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_SPEND_SHOP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, DateTime TIMESTAMP, Item BIGINT,
            ItemLabelHash BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_GIVE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT, ToUserId BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_GIVE_JOB (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT, ToUserId BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_ALLOT (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_RECOUP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_PURCH (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Online_AWARD_XP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, Amount BIGINT,
            PlayingTime BIGINT)', s);
        -- Debug events: invites received, sessions hosted (type), weather changes (the previous
        -- weather type), missions started (name), clips played (clip and dictionary hashes, times
        -- played), gameplay frame rate samples at a position.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_INVITE_RECEIVED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_NPC_INVITE_RECEIVED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_SESSION_HOSTED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, SessionType INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_WEATHER (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, PreviousType BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MISSION_STARTED (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, name VARCHAR(128))', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CLIP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, cn BIGINT, dn BIGINT, tp INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_GAMEPLAY_FPS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, DateTime TIMESTAMP, x DOUBLE PRECISION, y DOUBLE PRECISION,
            fps DOUBLE PRECISION)', s);
        -- Draw list name hashes (dln) and entity counts (dlc) of a frame sample (ParentId).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_DRAW_LISTS_DLS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, dln BIGINT, dlc BIGINT)', s);
        -- Cutscene lighting costs: cutscene hash (name), depth of field active, camera and lighting
        -- approved flags; minimum, maximum, average and deviation of each cost.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CUTSCENELIGHTS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, name BIGINT, DOFA BOOLEAN, CAMA BOOLEAN, LGTA BOOLEAN,
            Direct_min DOUBLE PRECISION, Direct_max DOUBLE PRECISION, Direct_avg DOUBLE PRECISION,
            Direct_std DOUBLE PRECISION, Scene_min DOUBLE PRECISION, Scene_max DOUBLE PRECISION,
            Scene_avg DOUBLE PRECISION, Scene_std DOUBLE PRECISION, LOD_min DOUBLE PRECISION,
            LOD_max DOUBLE PRECISION, LOD_avg DOUBLE PRECISION, LOD_std DOUBLE PRECISION,
            Total_min DOUBLE PRECISION, Total_max DOUBLE PRECISION, Total_avg DOUBLE PRECISION,
            Total_std DOUBLE PRECISION)', s);
        -- Capture results per capture zone (zone hash): frame rate and ms per frame, CPU sets,
        -- GPU timings and threads (name hashes).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CAPTURE_FPS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, zone BIGINT, avg DOUBLE PRECISION,
            std DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CAPTURE_MSPERFRAME (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, zone BIGINT, avg DOUBLE PRECISION,
            std DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CAPTURE_CPU (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, zone BIGINT, name BIGINT, set BIGINT,
            min DOUBLE PRECISION, max DOUBLE PRECISION, avg DOUBLE PRECISION, std DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CAPTURE_GPU (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, zone BIGINT, name BIGINT, time DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_CAPTURE_THREAD (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, zone BIGINT, name BIGINT,
            min DOUBLE PRECISION, max DOUBLE PRECISION, avg DOUBLE PRECISION, std DOUBLE PRECISION)', s);
        -- Mini game leaderboards of leaderboard version 1 (the version the host's ps3, xbox and win
        -- LeaderboardVersion settings name): each player's medal, and in the detailed ones the
        -- medal counts, at a time.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_TRIATHLON (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_SRANGE (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_HUNTING (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL_COLUMN INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_RACES (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL INTEGER, NUM_BRONZE_MEDALS INTEGER,
            NUM_SILVER_MEDALS INTEGER, NUM_GOLD_MEDALS INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_FLIGHT_SCHOOL_BY_TIME (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL INTEGER, NUM_BRONZE_MEDALS INTEGER,
            NUM_SILVER_MEDALS INTEGER, NUM_GOLD_MEDALS INTEGER)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Leaderboard_Player_Stats_v1_MINI_GAMES_FLIGHT_SCHOOL_BY_DIST (
            PlayerName VARCHAR(64), Timestamp TIMESTAMP, MEDAL INTEGER, NUM_BRONZE_MEDALS INTEGER,
            NUM_SILVER_MEDALS INTEGER, NUM_GOLD_MEDALS INTEGER)', s);
    END LOOP;
END $$;
