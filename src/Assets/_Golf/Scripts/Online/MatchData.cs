/*
 * Holds a golf match record that BinaryFormatter turns into bytes, which are passed between
 * participants as the turn-based match's data. Per player, it keeps a score and a shot list for
 * each hole. Load rebuilds a record from the match's bytes, or makes a fresh one through InitData.
 * InitFromData then binds participants, finds the local and opponent indices and works out each
 * side's next hole from scores above zero. PlayMatch copies scores into the game's PlayerInfo
 * objects, AddShot records shots during play, and EndTurn copies scores back, trims shots,
 * serializes the record and then passes the turn, ends the match or keeps the turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

#pragma warning disable 414

[Serializable]
public class MatchData
{
	[Serializable]
	public struct InternalVector3
	{
		/// <summary>
		/// Plain floats carry a Vector3 inside the record, because the binder below admits this
		/// struct but not Vector3.
		/// </summary>
		public float x, y, z;

		public InternalVector3(Vector3 source)
		{
			x = source.x; y = source.y; z = source.z;
		}

		/// <summary>
		/// Mutates in place, which works on the BallPos and Velocity fields because they are
		/// fields, not properties.
		/// </summary>
		public void FromVector3(Vector3 source)
		{
			x = source.x; y = source.y; z = source.z;
		}

		public Vector3 ToVector3()
		{
			return new Vector3(x,y,z);
		}
	} 



	[Serializable]
	public class ShotTimeData
	{
		public InternalVector3 Pos;
		/// <summary>
		/// AddShotTimeData fills this from its velocity argument.
		/// </summary>
		public InternalVector3 Dir;

		public ShotTimeData(Vector3 pos, Vector3 dir)
		{
			Pos = new InternalVector3(pos);
			Dir = new InternalVector3(dir);
		}
	}

	[Serializable]
	public class ShotData
	{
		public InternalVector3 BallPos;
		/// <summary>
		/// Packs flags into the value: +10 for a putt, +100 for a risky shot; for example, strength
		/// 5 with both flags set is stored as 115.
		/// </summary>
		public float Strength;
		/// <summary>
		/// 255 stands for no surface (index -1); an index above 255 or below -1 makes
		/// Convert.ToByte throw an OverflowException in MakeShot.
		/// </summary>
		public byte TileIdx;
		public InternalVector3 Velocity;
		/// <summary>
		/// A GolfBall.EventType value, written by AddShotEvent.
		/// </summary>
		public byte Event;
		public List<ShotTimeData> TimeData = new List<ShotTimeData>();

		public int TileIndex
		{
			get
			{
				int idx = Convert.ToInt32(TileIdx);
				if (idx == 255)
					idx = -1;
				return idx;
			}
		}

		public bool HitWater(int eventInt)
		{
			return eventInt == (int)GolfBall.EventType.WATER;
		}

		public bool IsRisky()
		{
			// Because of the packing, a risky putt (e.g. 115) reports risky and not putting.
			return Strength >= 99;
		}

		public bool IsPutting()
		{
			return !IsRisky() && Strength >= 9;
		}


		/// <summary>
		/// Peels off the flags from the top down: 115 gives 15 and then 5. This only recovers the
		/// raw strength when it was below 10.
		/// </summary>
		public float ActualStrength()
		{
			float str = Strength;
			if (str >= 100)
				str -= 100;
			if (str >= 10)
				str -= 10;
			return str;
		}

		public void MakeShot(Vector3 ballPos, Vector3 velocity, float strength, bool isRiskyShot, bool isPutting, int blockSurfaceIndex)
		{
			BallPos.FromVector3(ballPos);
			Strength = strength + (isPutting ? 10 : 0) + (isRiskyShot ? 100 : 0);
			TileIdx = Convert.ToByte((blockSurfaceIndex != -1) ? blockSurfaceIndex : 255);
			Velocity.FromVector3(velocity);
			// Empties any time samples, so a reused ShotData starts its path afresh.
			TimeData.Clear ();
		}

		public void AddShotEvent(bool hasHole, bool inWater, bool OOB)
		{
			GolfBall.EventType eventType = GolfBall.EventType.NONE;
			// The first true flag wins in the order hole, water, out of bounds; with no flag set
			// the event stays NONE.
			if (hasHole)
				eventType = GolfBall.EventType.HAS_HOLE;
			else if (inWater)
				eventType = GolfBall.EventType.WATER;
			else if (OOB)
				eventType = GolfBall.EventType.OUT_OF_BOUNDS;
			Event = Convert.ToByte((int)eventType);
		}

		public void AddShotTimeData(Vector3 pos, Vector3 velocity)
		{
			ShotTimeData timeData = new ShotTimeData(pos, velocity);
			TimeData.Add (timeData);
		}
    }


    [Serializable]
    public class TurnData
    {
        /// <summary>
        /// A value of zero or below means the hole is unplayed; every count of holes in this class
        /// tests for Score &gt; 0.
        /// </summary>
        public int Score;
        public List<ShotData> Shots = new List<ShotData>();
		public string Extra = string.Empty;
		
        public TurnData()
        {
        }
    }


    [Serializable]
    public class MatchPlayerData
    {
        /// <summary>
        /// Participant and Player are not sent with the record, so InitFromData sets them again
        /// from the live match.
        /// </summary>
        [NonSerialized]
        public UM_TBM_Participant Participant;
        [NonSerialized]
        public PlayerInfo Player;

        public TurnData[] Turns = new TurnData[GameScene.HOLES_PER_MATCH];

		public string Extra = string.Empty;
		
        public MatchPlayerData()
        {
            for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
                Turns[i] = new TurnData();
        }
    }


    public string Version;
    /// <summary>
    /// BinaryFormatter runs no constructors or initializers, so these NonSerialized fields start at
    /// their defaults after Load, and InitFromData resets them.
    /// </summary>
    [NonSerialized]
    public int NumPlayers = 0;
    public int OpponentPlayerIdx
    {
        get
        {
            return _opponentPlayerIdx;
        }
    }
    public int LocalPlayerIdx
    {
        get
        {
            return _localPlayerIdx;
        }
    }
    [NonSerialized]
    private int _localPlayerIdx = 0;
    /// <summary>
    /// The slots stay null until InitFromData or InitData fills one for each participant.
    /// </summary>
    public MatchPlayerData[] PlayerData = new MatchPlayerData[GameScene.MAX_PLAYERS];
    [NonSerialized]
    public UM_TBM_Match Match;

    public DateTime LastTurnTime;

    /// <summary>
    /// -1 means no course has been chosen; HasData tests for this.
    /// </summary>
    public int Course = -1;

    [NonSerialized]
    private int _currentHole = 0;
    [NonSerialized]
    private int _opponentsCurrentHole = 0;
    [NonSerialized]
    private int _opponentPlayerIdx;
    [NonSerialized]
    private bool _waitForOpponent = false;
    /// <summary>
    /// This value is serialized, but after loading it is replaced by the match's own turn flag.
    /// </summary>
    public bool IsLocalPlayerTurn = false;
    [NonSerialized]
    public bool IsInvitation = false;
    [NonSerialized]
    public UM_TBM_Invite Invitation;

    public int HoleInPlay
    {
        get
        {
            // This is the hole neither side has finished; for example, local 3 and opponent 2 give
            // 2.
            return Mathf.Min(_currentHole, _opponentsCurrentHole);
        }
    }

    public int NextHoleToPlay
    {
        get
        {
            return _currentHole;
        }
    }

    public bool WaitForOpponent
    {
        get
        {
            return _waitForOpponent;
        }
    }

    public bool HasData()
    {
        return (Course >= 0);
    }

    public void InitFromData(UM_TBM_Match match)
    {
        Match = match;

        NumPlayers = match.Participants.Count;
        // A lone participant means the opponent's slots are skipped wherever WaitForOpponent is
        // checked.
        _waitForOpponent = (NumPlayers == 1);
        for (int i = 0; i < match.Participants.Count; i++)
		{
			MatchPlayerData playerData = PlayerData[i];
			if (playerData == null)
			{
				playerData = new MatchPlayerData();
				PlayerData[i] = playerData;
			}
			playerData.Participant = match.Participants[i];
            // Pairs participants with GameScene.Players by position, so Players needs at least as
            // many entries.
            playerData.Player = GameScene.Players[i];

            // With more than two participants, the last one that is not local becomes the
            // opponent.
            if (match.LocalParticipant.Playerid == playerData.Participant.Playerid)
            {
                _localPlayerIdx = i;
            }
            else
            {
                _opponentPlayerIdx = i;
            }
        }

        _currentHole = 1;
        _opponentsCurrentHole = 1;
        // With scores 4, 5, 0, … the last scored index is 1, so the next hole is 3; with a gap
        // such as 4, 0, 5 the highest scored index still wins.
        for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
        {
            if (PlayerData[_localPlayerIdx].Turns[i].Score > 0)
                _currentHole = i + 2; // +2 because i is 0 based and we want the next hole
            if (!WaitForOpponent && PlayerData[_opponentPlayerIdx].Turns[i].Score > 0)
                _opponentsCurrentHole = i + 2; // +2 because i is 0 based and we want the next hole
        }

        IsLocalPlayerTurn = Match.IsLocalPlayerTurn;
        // This may clear the flag that was just set, if the local player is ahead in holes.
        UpdateLocalPlayerTurn();
    }

    public void CopyIntoPlayerInfo()
    {
        for (int i = 0; i < Match.Participants.Count; i++)
        {
            MatchPlayerData matchData = PlayerData[i];
            PlayerInfo player = matchData.Player;

            // Resets the player, then adds up only the scored holes; NumHolesPlayed ends at the
            // highest scored hole number.
            player.Reset();
            player.TotalScore = 0;

            for (int j = 0; j < GameScene.HOLES_PER_MATCH; j++)
            {
                int score = PlayerData[i].Turns[j].Score;
                player.ChampionshipScores[j] = score;
                if (score > 0)
                {
                    player.NumHolesPlayed = j + 1;
                    player.TotalScore += score;
                }
            }

            player.PlayerName = (LocalPlayerIdx == i) ? Localization.Get("LOC_MultiplayerYou") : matchData.Participant.DisplayName;
            player.ActualPlayerName = matchData.Participant.DisplayName;
        }
    }

    public void PlayMatch(bool loadScene)
    {
        // The player to act follows the match's turn flag, not IsLocalPlayerTurn.
        GameScene.CurrentPlayerIdx = !Match.IsLocalPlayerTurn ? _opponentPlayerIdx : _localPlayerIdx;
        CopyIntoPlayerInfo();
        GameScene.InPassAndPlay = false;
        GameScene.InOnlineGame = true;
        GameScene.Instance.InChampionshipMode = true;

        // An index beyond the course list leaves course null, so no scene loads.
        CourseData course = Course < GameScene.Instance.GameData.Courses.Length ? GameScene.Instance.GameData.Courses[Course] : null;
        GameScene.NumPlayers = Match.Participants.Count;
        if (loadScene && course != null)
        {
            GameUI.Instance.LoadSceneWithFade(course.Holes[0].Scene, 0);
        }
    }

    private void UpdateCurrentHoles()
    {
        _currentHole = 1;
        _opponentsCurrentHole = 1;
        for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
        {
            // Pulls the local scores back from PlayerInfo before counting, unlike InitFromData,
            // which reads the stored turns.
            PlayerData[_localPlayerIdx].Turns[i].Score = PlayerData[_localPlayerIdx].Player.ChampionshipScores[i];
            if (PlayerData[_localPlayerIdx].Turns[i].Score > 0)
                _currentHole = i + 2; // +2 because i is 0 based and we want the next hole
            if (!WaitForOpponent && PlayerData[_opponentPlayerIdx].Turns[i].Score > 0)
                _opponentsCurrentHole = i + 2; // +2 because i is 0 based and we want the next hole
        }
    }

    public ShotData AddShot(Vector3 ballPos, Vector3 velocity, float strength, bool isRiskyShot, bool isPutting, int blockSurfaceIndex)
    {
        ShotData shot = new ShotData();
        shot.MakeShot(ballPos, velocity, strength, isRiskyShot, isPutting, blockSurfaceIndex);
		// GameScene.HoleIndex is used as a 0-based index into Turns.
		TurnData turn = PlayerData[GameScene.CurrentPlayerIdx].Turns[GameScene.HoleIndex];
        turn.Shots.Add(shot);
        // The returned shot is the object already in the list, so the events and time data a
        // caller adds later go into the record.
        return shot;
    }

    public void EndTurn()
    {
        // update score
        for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
        {
			// copy score into match data
			PlayerData[GameScene.CurrentPlayerIdx].Turns[i].Score = GameScene.Players[GameScene.CurrentPlayerIdx].ChampionshipScores[i];

			// clear out any shots that are before the current hole
			if (i < _currentHole - 2)
			{
				// _currentHole still holds its value from before this turn; with 4, holes 0 and 1
				// lose their shots and the previous hole keeps them.
				PlayerData[0].Turns[i].Shots.Clear();
				if (!WaitForOpponent && PlayerData[1] != null)
					PlayerData[1].Turns[i].Shots.Clear();
			}

            // clear out any of the opponent's shots for this turn
            if (!WaitForOpponent)
                PlayerData[_opponentPlayerIdx].Turns[i].Shots.Clear();
        }

        // Recounts progress from the scores just copied, so the checks below see the finished
        // hole.
        UpdateCurrentHoles();
        LastTurnTime = DateTime.UtcNow;

        // The bytes are taken before IsLocalPlayerTurn changes below, so they hold its earlier
        // value.
        byte[] data = ConvertToByteArray();

        // The local player is now ahead; for example, after finishing hole 2 the local side is on
        // 3 while the opponent is on 2, so the turn passes.
        if (_currentHole > _opponentsCurrentHole)
        {
            // move onto next player
            int nextParticipant = -1;
            // Finds the index of the current participant, then steps to the next one and wraps to
            // 0 when an opponent exists; a solo match sends null instead.
            for (int i = 0; i < NumPlayers; i++)
            {
                if (Match.CurrentParticipant.Playerid == Match.Participants[i].Playerid)
                    nextParticipant = i;
            }
            nextParticipant++;
			if (nextParticipant >= Match.Participants.Count)
			{
				if (!WaitForOpponent)
					nextParticipant = 0;
			}

            IsLocalPlayerTurn = false;
            UpdateLocalPlayerTurn();
			Match.TakeTrun(data, !WaitForOpponent ? Match.Participants[nextParticipant] : null);
        }
        else if (_currentHole == _opponentsCurrentHole && _currentHole == (GameScene.HOLES_PER_MATCH + 1))
        {
			// Both sides are past the last hole. As in golf, the lower total wins: 12 against 14
			// calls Win, and equal totals call Tie.
			int localScore = 0, opponentScore = 0; // this is the total score of the match x holes
			for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
			{
				localScore += PlayerData[_localPlayerIdx].Turns[i].Score;
				opponentScore += PlayerData[_opponentPlayerIdx].Turns[i].Score;
			}

            if (localScore < opponentScore)
            {
                Match.Win(data);
            }
            else if (localScore > opponentScore)
            {
                Match.Lose(data);
            }
            else
            {
                Match.Tie(data);
            }
        }
        else
        {
            // The local player is still level or behind, so the turn goes back to the local
            // participant.
            IsLocalPlayerTurn = true;
            UpdateLocalPlayerTurn();
            Match.TakeTrun(data, Match.LocalParticipant);
        }
    }

    public byte[] ConvertToByteArray()
    {
        BinaryFormatter bf = new BinaryFormatter();
        MemoryStream ms = new MemoryStream();
        // Fields marked NonSerialized, such as Match and the participants, are left out of the
        // bytes.
        bf.Serialize(ms, this);

        return ms.ToArray();
    }

    public void ConvertFromByteArray()
    {

    }

    // The data comes from the other player through the service: only the record's own types may be read from it.
    private sealed class MatchDataBinder : SerializationBinder
    {
        /// <summary>
        /// Matching is by full type name only, and the assembly name is ignored.
        /// </summary>
        private static readonly Type[] _types = { typeof(MatchData), typeof(MatchPlayerData), typeof(TurnData), typeof(ShotData),
            typeof(ShotTimeData), typeof(InternalVector3), typeof(List<ShotData>), typeof(List<ShotTimeData>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in _types)
            {
                if (type.FullName == typeName)
                    return type;
            }
            // Any other type stops deserialization, and Load's catch turns this into a null
            // result.
            throw new SerializationException("Unexpected type in match data: " + typeName);
        }
    }

    public static MatchData Load(UM_TBM_Match matchObj)
    {
        // Null or empty data means the match has no record yet, so a fresh one is built below.
        if (matchObj.Data != null && matchObj.Data.Length > 0)
        {
            Debug.Log("load data " + matchObj.Data.Length);
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new MatchDataBinder();
            ms.Write(matchObj.Data, 0, matchObj.Data.Length);
            ms.Seek(0, SeekOrigin.Begin);
            try
            {
                MatchData data = (MatchData)bf.Deserialize(ms);
                // The participant links and hole counters are rebuilt here, since they were not in
                // the bytes.
                data.InitFromData(matchObj);
                ms.Close();
                return data;
            }
            catch (SerializationException e)
            {
                Debug.Log("Failed to serialize. Reason: " + e.Message);
                ms.Close();
                return null;
            }
        }

        // create a new one
        MatchData info = new MatchData();
        info.Match = matchObj;
        info.InitData();
        return info;
    }

    public void InitData()
    {
        Version = GameScene.Instance.GameData.BuildNumber;
		NumPlayers = Match.Participants.Count;
        for (int i = 0; i < NumPlayers; i++)
        {
            MatchPlayerData playerdata = PlayerData[i];
            // Participant and Player are only set on slots created here; existing slots keep
            // theirs.
            if (playerdata == null)
            {
                playerdata = new MatchPlayerData();
                PlayerData[i] = playerdata;
                playerdata.Participant = Match.Participants[i];
                playerdata.Player = GameScene.Players[i];
            }

            if (Match.LocalParticipant.Playerid == playerdata.Participant.Playerid)
            {
                _localPlayerIdx = i;
            }
            else
            {
                _opponentPlayerIdx = i;
            }
        }

        LastTurnTime = DateTime.UtcNow;
        IsLocalPlayerTurn = Match.IsLocalPlayerTurn;

        _waitForOpponent = (NumPlayers == 1);
        UpdateLocalPlayerTurn();

    }

    /// <summary>
    /// Counts the holes scored by each side and keeps the turn flag only if the local player has no
    /// more holes than the opponent; for example, 3 against 2 logs a message and clears it.
    /// </summary>
    private void UpdateLocalPlayerTurn()
    {
        // some error checking
		if (IsLocalPlayerTurn)
		{
			int numHolesForLocalPlayer = 0, numHolesForOpponent = 0;
			for (int i = 0; i < GameScene.HOLES_PER_MATCH; i++)
			{
				if (PlayerData[_localPlayerIdx].Turns[i].Score > 0)
					numHolesForLocalPlayer++;
				if (PlayerData[_opponentPlayerIdx].Turns[i].Score > 0)
					numHolesForOpponent++;
			}

			// the local player may only be ahead of the opponent by not more than zero holes
			if (numHolesForLocalPlayer <= numHolesForOpponent)
				return;
			Debug.Log("should be local but data says no");
		}
		// Also reached when the flag was already false, leaving it false.
		IsLocalPlayerTurn = false;
    }
}
