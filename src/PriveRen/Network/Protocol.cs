/*
 * Defines the request and reply shapes the game client uses for its server calls, grouped by
 * feature with regions. Most classes pair a `method` string constant naming the remote call with a
 * nested Param for the request and public fields for the reply. Shared pieces such as FestivalData
 * and LoginData are reused across calls. Several replies hold data in positional arrays that
 * read-only properties unpack by index. Ranking types convert between 1-based ranks seen by
 * callers and 0-based values stored inside, and purchase and reward replies use -1 as the "not
 * present" value behind their has* properties.
 */
using System;
using System.Collections.Generic;

namespace PriveRen.Network {

	#region common objects

	//----------------------------------------------------------------------
	//108
	//----------------------------------------------------------------------
	// GameObject NetConnectError
	public class NetConnectError
	{
		public string message;
		public long opentime;
	}

	/// <summary>
	/// Festival state used in two places: the login reply (LoginData.festival) and the festival
	/// event (NetEventFestival.festival). A change to these fields changes both shapes.
	/// </summary>
	public class FestivalData
	{
		public int order;
		public bool valid;
		public int contest;
		public int cycle;
		public long start;
		public long end;
		/// <summary>
		/// Holds the following festival window; it repeats valid, contest, start and end but has no
		/// order or cycle.
		/// </summary>
		public Next next;
		public User user;

		public class Next
		{
			public bool valid;
			public int contest;
			public long start;
			public long end;
		}

		public class User
		{
			public Reward reward;
			public Quest quest;

			public class Reward
			{
				public int id;
				public bool taken;
			}

			public class Quest
			{
				public int day;
				public List<int[]> missions;
			}
		}
	}

	//108
	// GameObject Login
	public class LoginData
	{
		/// <summary>
		/// Login reply fields; NetLogin inherits all of them, so adding a field here also adds it
		/// to the login reply type.
		/// </summary>
		public GameVersion version;
		public bool devicechange;
		public long servertime;
		public NewComers newcomers;
		public Profile profile;
		public LastReward lastreward;
		public long resettime;
		public FestivalData festival;

		// 2016.12.14 추가
		public string playkey;

		public class GameVersion
		{
			public string app;
			public int asset;
			public int festival;
		}

		public class LastReward
		{
			public int stone;
			public int refine;
		}

		public class Profile
		{
			public int uid;
			public string name;
			public string nation;
			public string image;
			public int sp;
			public int bp;
			public int crystal;
			public int gold;
			public int diamond;
			public int refine;
			public int stamp;
			public int stampstone;
			public int arena;
			public int star;
			public int[] coupons;
			public List<int[]> stones;
			public string[][] links;
			public List<int> likemusic;
			public string option;

			/// <summary>
			/// These two flags share their names with NetSetProfile's reply fields.
			/// </summary>
			public bool changename;
			public bool changenation;

			public DailyReward dailyreward;
			public List<string> starterpacks;
			public long redeemremain;
			public List<string> payloads;
			public Status status;

			public class DailyReward
			{
				public int order;
				public long recvtime;
			}

			public class Status
			{
				public bool suspend;
				public Reason reason;


				public class Reason
				{
					public int refund;
					public int hack;
				}
			}
		}

		public class NewComers
		{
			public int[] followers;
			public int[] senders;
		}
	}

	/// <summary>
	/// Inherits every LoginData field as its reply and adds only the method name and the request
	/// Param.
	/// </summary>
	public class NetLogin : LoginData
	{
		public const string method = "login";

        public class Param
		{
            public string linkcode;
            public string linkid;
			public string uuid;
		}
	}

	//----------------------------------------------------------------------
	//103
	public class NetCreateUser
	{
		public const string method = "createUser";

		public class Param
		{
			public string name;
			public string nation;
			public string image;
			public string uuid;
			/// <summary>
			/// Initialized here so a new Param already has a non-null link whose fields can be
			/// assigned directly.
			/// </summary>
			public Link link = new Link();

			public class Link
			{
                public string linkcode;
                public string linkid;
                public string linkdata;
            }
        }
    }

	//----------------------------------------------------------------------
	//109
	public class NetAddLink
	{
		public const string method = "addLink";
		public class Param
		{
            public string linkcode;
            public string linkid;
            public string linkdata;
        }
    }

	//----------------------------------------------------------------------
	//110
	public class NetSetLink
	{
		public const string method = "setLink";
		public class Param
		{
            public string linkcode;
            public string linkid;
            public string linkdata;
        }
	}

	//----------------------------------------------------------------------
	//130
	public class NetLogout
	{
		public const string method = "logout";
	}
	//----------------------------------------------------------------------
	// 132
	public class NetEventOverlap
	{
		public const string method = "event_overlap";
	}

	#endregion // common objects

	#region single

	/// <summary>
	/// The playkey in this reply has the same name and type as the playkey carried by
	/// NetSaveSingle's SuccessParam and FailParam.
	/// </summary>
	public class NetPlaySingle
	{
		public const string method = "playSingle";
		public string playkey;
        public string[][] rankers;

        public class Param
		{
			public int musicid;
			public int noteid;
			public bool ranker;
		}
	}

	public class NetSaveSingle
	{
		public const string method = "saveSingle";

		/// <summary>
		/// SuccessParam and FailParam differ in their finish default. A new SuccessParam reports
		/// finish 1, and a new FailParam reports 0 unless it is assigned.
		/// </summary>
		public class SuccessParam
		{
			public string playkey;
			/// <summary>
			/// Created with the param, so result is non-null on a new SuccessParam.
			/// </summary>
			public Result result = new Result();

			public class Result
			{
				public int score;
				public int combo;
				public float accuracy;
				public int rank;
				public int great;
				public int cool;
				public int good;
				public int bad;
				public int miss;
				public int finish = 1;
			}
        }

		public class FailParam
		{
			public string playkey;
			public Result result = new Result();

			public class Result
			{
				public int finish;
			}
        }

		/// <summary>
		/// Stored as object rather than int, so a missing rank stays null and GetRanking can tell
		/// it apart from rank 0.
		/// </summary>
		private object ranking;
        public int star;
		public int arena;
		public int sp;

		/// <summary>
		/// Returns the stored value plus one, or 0 when ranking is null. A boxed 0 gives 1, and a
		/// string "4" gives 5 through Convert.ToInt32. A value Convert.ToInt32 cannot turn into an
		/// int throws instead of returning.
		/// </summary>
		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	#endregion // single

	#region campaign

	//117
	public class NetUnlockMusic
	{
		public const string method = "unlockMusic";
		public int[] coupons;

		public class UnlockMusic
		{
			public int musicid;
			public int noteid;

			public UnlockMusic( int musicid, int noteid )
			{
				this.musicid = musicid;
				this.noteid = noteid;
			}
        }

		public class Param
		{
			public List<UnlockMusic> music;

			/// <summary>
			/// count only sets the list's starting capacity; the list is still empty, and Add can
			/// go past count because the list grows as needed.
			/// </summary>
			public Param( int count )
			{
				music = new List<UnlockMusic>( count );
			}

			/// <summary>
			/// Appends one music/note pair in call order; nothing here removes duplicate pairs.
			/// </summary>
			public void Add( int musicid, int noteid )
			{
				music.Add( new UnlockMusic( musicid, noteid ) );
			}
        }
    }

    //118
    public class NetPlayCampaign
	{
		public const string method = "playCampaign";
		public string playkey;

		public class Param
		{
			public int level;
			public int musicid;
		}
	}

	//119
	public class NetSaveCampaign
	{
		public const string method = "saveCampaign";

		public int level; // 2016.12.06 추가
        public int[] coupons;

		public class Result
		{
			public int finish;
		}

		public class Param
		{
			public string playkey;
			/// <summary>
			/// Created with Param, so result.finish is 0 until it is set.
			/// </summary>
			public Result result = new Result();
		}
	}
	#endregion // campaign

	#region mission

	// 120
	public class NetUnlockMission
	{
		public const string method = "unlockMission";
		public int star;

		public class Param
		{
            public int chapter;
            public int stage;
        }
	}

	//121
	public class NetPlayMission
	{
		public const string method = "playMission";
		public string playkey;

		public class Param
		{
            public int chapter;
            public int stage;
        }
	}

	//122
	public class NetSaveMission
	{
		public const string method = "saveMission";
		public class Result
		{
			public int finish;
		}

		public class Param
		{
			public string playkey;
			public Result result = new Result();
		}

		public int[] stone;
		/// <summary>
		/// These fields start at -1 to mean "not set". Unlike NetPurchase, this class has no has*
		/// helpers, so the -1 check is left to whoever reads them.
		/// </summary>
		public int gold = -1;
		public int refine = -1;
        public int musicid = -1;
    }
    #endregion // mission

    #region festival

	//307
	// GameObject Festival.User.Ranking
	public class NetGetFestivalRanking
	{
		public const string method = "getFestivalRanking";

		public class Param
		{
			/// <summary>
			/// Takes 1-based positions and stores them 0-based: Param(1, 10) keeps start 0 and end
			/// 9. The setters are private, so this constructor is the only place start and end are
			/// assigned.
			/// </summary>
			public Param( int start, int end )
			{
				this.start = start - 1;
				this.end = end - 1;
			}

			public int start { get; private set; }
			public int end { get; private set; }
        }

		/// <summary>
		/// Same nullable rank storage as NetSaveSingle; GetRanking below applies the same
		/// null-to-0, else plus-one rule.
		/// </summary>
		private object ranking;
		public int stage;
		public int score;

		public string[] users;

		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	//303
	public class NetGetFestivalTable
	{
		public const string method = "getFestivalTable";
		public Table table;

		public class Table
		{
			public List<int[]> quest;
			public List<int[]> reward;
			public List<int[]> rewardstone;
			public List<int[]> shop;
		}
	}

	//304
	public class NetGetFestivalReward
	{
		public const string method = "getFestivalReward";
		public int id;
		public bool taken;
	}

	//305
	public class NetSetFestivalReward
	{
		public const string method = "setFestivalReward";
		public int diamond;
		public int crystal;
		public int[] stone;
	}

	//311
	public class NetAddFestivalQuest
	{
		public const string method = "addFestivalQuest";

		public class Param
		{
			public int mission;
		}

		/// <summary>
		/// Same layout as FestivalData.User.Quest, but it is a separate type, so one cannot be
		/// assigned to the other without copying.
		/// </summary>
		public class Quest
		{
			public int day;
			public List<int[]> missions;
		}

		public Quest quest;
	}

	//312
	public class NetSetFestivalQuestReward
	{
		public const string method = "setFestivalQuestReward";

		public class Param
		{
			public int mission;
		}

		public class Quest
		{
			public int day;
			public List<int[]> missions;
		}

		public int diamond;
		public Quest quest;
	}

	//313
	public class NetPurchaseFestival
	{
		public const string method = "purchaseFestival";

		public class Param
		{
			public int product;
		}

		public int diamond;
		public int musicid;
		public int noteid;
		public int[] stone;
		public int[] coupons;
	}
	#endregion // festival

	#region survival

	//201
	public class NetGetContest
	{
        public const string method = "getContest";

        public List<int[]> stages;
        public int life;
    }

	//209
	public class NetGetContestUpdate
	{
		public const string method = "getContestUpdate";
		public List<int[]> stages;
	}

	//202
	// GameObject Survival.Top3
	public class NetGetContestStageTop3
	{
		public const string method = "getContestStageTop3";

		public class Param
		{
			public int stage;
		}

		public class Ranker
		{
			public int score;
			public int uid;
			public string name;
			public string nation;
			public int sp;
			public int bp;
			public string image;
		}

		/// <summary>
		/// The field is named top3, but nothing here limits the array's length.
		/// </summary>
		public Ranker[] top3;
	}

	//203
	// GameObject SaveSingle
	public class NetPlayContest
	{
		public const string method = "playContest";

		public class Param
		{
			public int stage;
		}

		public string playkey;

		public int gold;
	}

	//205
	// GameObject SaveSingle
	public class NetSaveContest
	{
		public const string method = "saveContest";

		public class Param
		{
			public class Result
			{
				public int finish;
				public int score;
			}

			public string playkey;
			/// <summary>
			/// Created with Param, so result.finish and result.score start at 0.
			/// </summary>
			public Result result = new Result();
		}
	}

	//207
	public class NetSetSurvivalLife
	{
		public const string method = "setSurvivalLife";

		public int life;
		public int stageid;
	}

	//213
	// GameObject Festival
	public class NetEventFestival
	{
		public const string method = "event_festival";
		public FestivalData festival;
	}

	#endregion // survival

	#region match
	//246번.
	public class NetMatch
	{
		public const string method = "match";

		public class Param
		{
            public int noteid;
            /// <summary>
            /// The request sends stoneslot as a flat List&lt;int&gt;. The match events in this
            /// region reply with List&lt;int[]&gt;, so the request and reply shapes differ.
            /// </summary>
            public List<int> stoneslot;
        }
		
	}

	//247번.
	public class NetMatchCancel
	{
		public const string method = "cancelMatch";
	}

	// 248
	public class NetRequestChallenge
	{
		public const string method = "requestChallenge";

		public class Param
		{
			public int uid;
            public int musicid;
            public int noteid;
            public List<int> stoneslot;
        }

		public long expire;
	}

	//249번.
	public class NetCancelChallenge
	{
		public const string method = "cancelChallenge";

		public class Param
		{
			public int uid;
		}
	}

	//250번.
	public class NetAcceptChallenge
	{
		public const string method = "acceptChallenge";

		public class Param
		{
			public List<int> stoneslot;
		}
	}

	public class NetRefuseChallenge
	{
		public const string method = "refuseChallenge";

		public class Param
		{
			public int status;
		}
	}

	public class NetVoidMatch
	{
		public const string method = "voidMatch";

		public class Param
		{
			public string playkey;
		}
	}

	public class NetSaveMatch
	{
		public const string method = "saveMatch";

		/// <summary>
		/// Constants for a match outcome, numbered 0, 1 and 2.
		/// </summary>
		public const int Lose = 0;
		public const int Draw = 1;
		public const int Win = 2;

		public class Param
		{
			public string playkey;
			/// <summary>
			/// result and its nested user are both created on construction, so a new Param can be
			/// filled in without null checks.
			/// </summary>
			public Result result = new Result();

			public class User
			{
				public int finish;
				public int score;
				public bool confirm;
			}

			public class Result
			{
				public int finish;
				public int winpoint;
				public int score ;
				public User user = new User();
			}
		}

		public class Reward
		{
			public int gold;
			public int winningbonus ;
		}

		public class Record
		{
			public int win;
			public int lose;
			public int draw;
			public int winning;
		}

		private object ranking;
		public int bp;
		public Reward reward;
		public Record record;
		public int remaingold;

		/// <summary>
		/// Same conversion as NetSaveSingle.GetRanking: null gives 0, and any other value gives the
		/// stored number plus one.
		/// </summary>
		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	//256번. 친구 초대하고 결과 안 주고 나가버리기.
	public class NetLeave
	{
		public const string method = "leave";
	}

	public class NetPlayAI
	{
		public const string method = "playAI";

		public class Param
		{
		}

		public class User
		{
            public int uid;
            public string name;
            public string nation;
            public int sp;
            public int bp;
            public string image;
        }

		public string playkey;
		public int musicid;
		public int noteid;
		public User user;
	}

	// 267
	public class NetGetMatchLog
	{
		public const string method = "getMatchLog";
		/// <summary>
		/// Nothing in Param enforces this value; the range set through rankingStart and rankingEnd
		/// is not clamped to it.
		/// </summary>
		public const int MaxCount = 30;

		public class Param
		{
			private int start;
			private int end;

			/// <summary>
			/// Exposes the private 0-based start as a 1-based rank. Setting 1 stores 0, and a fresh
			/// Param reports rankingStart 1 and rankingEnd 1 because both fields start at 0.
			/// </summary>
			public int rankingStart
			{
				get { return start + 1; }
				set { start = value - 1; }
			}

			public int rankingEnd
			{
				get { return end + 1; }
				set { end = value - 1; }
			}
		}
		/// <summary>
		/// Unpacks a positional profile array: index 0 is sp and index 1 is bp, parsed with
		/// int.Parse on every read. A non-numeric entry throws FormatException, and a shorter array
		/// throws IndexOutOfRangeException.
		/// </summary>
		public class UserPlayer
		{
			private string[] profile;
			private int[][] stones;

			public int sp
            {
                get { return int.Parse(profile[0]); }
            }

			public int bp
			{
				get { return int.Parse(profile[1]); }
			}

			/// <summary>
			/// Builds a new Stone array from stones on each read, so repeated reads return
			/// different array instances.
			/// </summary>
			public Stone[] stone
			{
				get { return GetStone(stones); }
			}
		}

		/// <summary>
		/// profile holds uid, name, nation, image, sp and bp at indexes 0 to 5, and result holds
		/// finish and score at 0 and 1. The numeric entries are parsed on every access and throw on
		/// bad text or on a short array.
		/// </summary>
		public class UserMatch
		{
			private string[] profile;
			private int[] result;
			private int[][] stones;

			public int uid
			{
				get { return int.Parse(profile[0]); }
			}

			public string name
			{
				get { return profile[1]; }
			}

			public string nation
			{
				get { return profile[2]; }
			}

			public string image
			{
				get { return profile[3]; }
			}

			public int sp
			{
				get { return int.Parse(profile[4]); }
			}

			public int bp
			{
				get { return int.Parse(profile[5]); }
			}

			public int finish
			{
				get { return result[0]; }
			}

			public int score
			{
				get { return result[1]; }
			}

			public Stone[] stone
			{
				get { return GetStone(stones); }
			}
		}

		/// <summary>
		/// result packs eight values by position. playtime stays a long, and the others are cast to
		/// int, which drops high bits in the default unchecked context if a value exceeds the int
		/// range.
		/// </summary>
		public class MatchLog
		{
			private long[] result;

			public int musicid { get { return ( int )result[0]; } }
			public int noteid { get { return ( int )result[1]; } }
			public long playtime { get { return result[2]; } }
			public int bp { get { return ( int )result[3]; } }
			public int winningbonus { get { return ( int )result[4]; } }
			public int winpoint { get { return ( int )result[5]; } }
			public int finish { get { return ( int )result[6]; } }
			public int score { get { return ( int )result[7]; } }

			public UserPlayer me;
			public UserMatch user;
		}

		/// <summary>
		/// Makes one Stone per row of data in the same order, so an empty input gives an empty
		/// array. A null data array throws NullReferenceException when Length is read.
		/// </summary>
		private static Stone[] GetStone( int[][] data )
		{
			Stone[] stone = new Stone[data.Length];
			for ( int i = 0; i < data.Length; ++i ) stone[i] = new Stone( data[i] );
			return ( stone );
		}

		public MatchLog[] logs;
	}

	// 268
	// GameObject Match
	public class NetEventMatch
	{
		public const string method = "event_match";

		// 1 = Random, 2 = Friend
		public int matchtype;
		// Server Address
		public string addr;
		// 친구와 배틀인 경우의 RoomID
		public string roomid;
		// 2016.10.26 추가. 배틀 로그 기록 및 검증을 위함.
		public string playkey;
		public int musicid;
		public int noteid;
		
		/// <summary>
		/// The opponent's stoneslot here is a list of int arrays, unlike the flat List&lt;int&gt;
		/// sent in match requests.
		/// </summary>
		public class User
		{
            public int uid;
            public string name;
            public string nation;
            public int sp;
            public int bp;
            public string image;

            public List<int[]> stoneslot;
        }

		public User user;
	}

	//269
	// GameObject Match
	public class NetEventRequestChallenge
	{
		public const string method = "event_requestChallenge";
		public class User
		{
            public int uid;
            public string name;
            public string nation;
            public int sp;
            public int bp;
            public string image;

			public int musicid;
            public int noteid;

            /// <summary>
            /// Same nested-array stoneslot shape as NetEventMatch.User.
            /// </summary>
            public List< int[] > stoneslot;
        }
		
		public long expire;
		public User user;
	}

	//270
	public class NetEventCancelChallenge
	{
		public const string method = "event_cancelChallenge";
	}

	//271
	public class NetEventRefuseChallenge
	{
		public const string method = "event_refuseChallenge";
		public int status;
	}

	#endregion // match

	#region chat

	//261
	// 261
	public class NetJoinChat
	{
		public const string method = "joinChat";
		public class Param
		{
			public string channel;
			public long leavetime;
		}

		public List < string [] > messages;
	}

	//262
	// 262
	public class NetLeaveChat
	{
		public const string method = "leaveChat";
		public class Param
		{
			public string channel;
		}
	}

	//263
	// 263
	public class NetChat
	{
		public const string method = "chat";
		public class Param
		{
			public string channel;
			public string message;
		}
	}

	//264
	// 264
	public class NetWhisper
	{
		public const string method = "whisper";
		public class Param
		{
			public int uid;
			public string message;
		}
	}


	//266
	//266
	public class NetEventChat : IChatEvent
	{
		public const string method = "event_chat";
		public string [] message;

		/// <summary>
		/// Reads the positional message array: index 0 is the time (long.Parse), 1 the uid
		/// (int.Parse), 2 the name and 3 the text. Each getter reparses on every read and throws if
		/// the array is too short or an entry is not numeric.
		/// </summary>
		public long chattime { get { return ( long.Parse( this.message[0] ) ); } }
		public int uid { get { return ( int.Parse( this.message[1] ) ); } }
		public string name { get { return ( this.message[2] ); } }
		public string chatText { get { return ( this.message[3] ); } }
		/// <summary>
		/// channel is the only optional entry. A message with four entries returns String.Empty,
		/// and a fifth entry is returned as is.
		/// </summary>
		public string channel { get { return ( message.Length >= 5 ? this.message[4] : String.Empty ); } }
		public ChatEventType type { get { return( ChatEventType.Chat ); } }

		// 2016.11.28 이거 이젠 DeSerialize 되기때문에 Client에서 추가해줘야 함.
		public DateTime time { get; set; }
	}

	//275
	//275
	public class NetEventWhisper : IChatEvent
	{
		/// <summary>
		/// Uses named fields instead of a positional array, so unlike NetEventChat it has no
		/// channel or chattime to parse.
		/// </summary>
		public const string method = "event_whisper";
		public int uid;
		public string name;
		public string message;

		public ChatEventType type { get { return ( ChatEventType.Whisper ); } }

		// 2016.11.28 이거 이젠 DeSerialize 되기때문에 Client에서 추가해줘야 함.
		public DateTime time { get; set; }
	}
	#endregion // chat

	#region link

	//332번. 링크에 대한 유저 프로필.
	public class NetGetUserByLink
	{
		public const string method = "getUserByLink";
		
		public class Param
		{
            public string linkcode;
            public string linkid;
        }

		public int uid;
        public string name;
        public string nation;
        public int sp;
        public int bp;
        public string image;
    }
    #endregion // link

    #region profile

    //333
	// GameObject User.Profile
	public class NetGetUserByUID
	{
		public const string method = "getUserByUID";

		public class Param
		{
			public List < int > uids;
		}

		public class User
		{
            public int uid;
            public string name;
            public string nation;
            public int sp;
            public int bp;
            public string image;
        }

		public User [] users;
	}	

	//334번.
	// OBJ GameObject User.Profile
	public class NetGetProfile
	{
		public const string method = "getProfile";
		
		public class Param
		{
			public int uid;
		}

		/// <summary>
		/// option is a long alongside the text; its meaning is not used anywhere in this file.
		/// </summary>
		public class Message
		{
			public string text;
			public long option;
		}

		public class Single
		{
			public int sp;
			public int playcount;
			public int [] ranks;
		}

		public class BattleRecord
		{
			public int win;
			public int lose;
			public int draw;
		}

		public class Battle
		{
			public int bp;
			public int arena;
			public int maxwinning;
			public int maxbp;
			public BattleRecord record;
		}

		public string name;
		public string nation;
		public string image;
		public Message message;

		public long joindate;
		public int followers;

		public Single single;
		public Battle battle;
	}

	//335번.
	// OBJ GameObject User.Profile
	public class NetSetProfile
	{
		public const string method = "setProfile";
		/// <summary>
		/// These strings match the name, nation, image and message fields of NetGetProfile.
		/// Param.profile is a plain string and value an object, so each request carries one field
		/// name and one new value.
		/// </summary>
		public const string Name = "name";
		public const string Nation = "nation";
		public const string Image = "image";
		public const string Message = "message";

		public class Param
		{
			public string profile;
			public object value;
		}

        public bool changename;
		public bool changenation;
	}

	//336번.
	public class NetSetOption
	{
		public const string method = "setOption";
		
		public class Param
		{
			public string option;
		}
	}

	#endregion // profile
	#region status

	// cs:0003 API:400
	public class NetEnterMatch
	{
		public const string method = "enterMatch";

		public class BattleRecord
		{
			public int win;
			public int lose;
			public int draw;
			public int winning;
		}

		/// <summary>
		/// Same nullable rank and GetRanking rule as the other ranking replies: null gives 0,
		/// otherwise the value plus one.
		/// </summary>
		private object ranking;
		public BattleRecord record;
		public int remaingold;

		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	// cs:0019 API:408
	public class NetGetRecordAll
	{
		public const string method = "getRecordAll";
		public int [][] records;
    }
    // cs:0014 API:409
    public class NetGetCampaignAll
    {
        public const string method = "getCampaignAll";

        public int[][] stages;
		public int level;
    }

	// 2016.12.23
    public class NetGetMissionAll
    {
        public const string method = "getMissionAll";

        public int[][] mission;     
    }
    #endregion

    #region rank

    // 408번 프로토콜...
    // cs:0020 API:500
    public class NetSetLinkMusic
	{
		public const string method = "setLikeMusic";
		public class Param
		{
			public int musicid;
			public bool like;
		}
		// 업데이트해야될 횟수
		public int count;
	}

	// cs:0021 API:501
	public class NetGetLikeMusic
	{
		public const string method = "getLikeMusic";
		/// <summary>
		/// Same 1-based accessors over 0-based private fields as NetGetMatchLog.Param: setting
		/// rankingEnd to 50 stores 49.
		/// </summary>
		public class Param
		{
			private int start;
			private int end;

			public int rankingStart
			{
				get { return start + 1; }
				set { start = value - 1; }
			}

			public int rankingEnd
			{
				get { return end + 1; }
				set { end = value - 1; }
			}
		}
		public class HotMusic
		{
			public int musicid;
			public int count;
		}

		public List < HotMusic > music;
	}

	//354
	public class NetGetMusicTop3
	{
		public const string method = "getMusicTop3";
		public class Param
		{
			public int noteid;
        }

		// [0] = uid
		// [1] = name
		// [2] = sp
		// [3] = nation
		// [4] = image
		public string[][][] users;
	}

	//355    
	public class NetGetMusicRanking
	{
		public const string method = "getMusicRanking";
		public class Param
		{
			public int musicid;
			public int noteid;

			private int start;
			private int end;

			/// <summary>
			/// musicid and noteid are plain fields, while the range goes through the 1-based
			/// properties that store start and end one lower.
			/// </summary>
			public int rankingStart
			{
				get { return start + 1; }
				set { start = value - 1; }
			}

			public int rankingEnd
			{
				get { return end + 1; }
				set { end = value - 1; }
			}
		}

		public string[] users;
	}

	//356번.
	public class NetGetSingleRanking
	{
		public const string method = "getSingleRanking";
		public class Param
		{
			public int region;
			private int start;
			private int end;

			/// <summary>
			/// region sits beside the same 1-based range properties; setting rankingStart 11 and
			/// rankingEnd 20 stores 10 and 19.
			/// </summary>
			public int rankingStart
			{
				get { return start + 1; }
				set { start = value - 1; }
			}

			public int rankingEnd
			{
				get { return end + 1; }
				set { end = value - 1; }
			}
		}

		private object ranking;

		//2015.08.10 추가됨. [0]=uid, [1]=name, [2]=sp
		public string[] users;

		/// <summary>
		/// null gives 0; otherwise the stored rank plus one, using Convert.ToInt32 as in
		/// NetSaveSingle.
		/// </summary>
		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	//357번
	public class NetGetBattleRanking
	{
		public const string method = "getBattleRanking";
		public class Param
		{
			public int region;
			private int start;
			private int end;

			/// <summary>
			/// Same offset handling as NetGetSingleRanking.Param: the getters add one back, so
			/// values round-trip unchanged for callers.
			/// </summary>
			public int rankingStart
			{
				get { return start + 1; }
				set { start = value - 1; }
			}

			public int rankingEnd
			{
				get { return end + 1; }
				set { end = value - 1; }
			}
		}

		private object ranking;

		//2015.09.08 추가됨. [0]=uid, [1]=name, [2]=sp
		public string[] users;

		public int GetRanking()
		{
			return ( ranking != null ? ( Convert.ToInt32( ranking ) + 1 ) : 0 );
		}
	}

	//358번
	public class NetGetNationRanking
	{
		public const string method = "getNationRanking";

		/// <summary>
		/// Typed as object, so code reading it has to test its runtime type before use.
		/// </summary>
		public object nation;
		public int[] me;
	}

	#endregion // rank

	#region shop
	// cs:0022 API:601
	// 1 = Package, 2 = Shop, 3 = Japan Shop, 4=World Limit Shop
	public class NetGetShopEvent
	{
		public const string method = "getShopEvent";
		public ShopEvent[] events;
	}

	// cs:0002 API:603
	public class NetPurchase
	{
		public const string method = "purchase";

		public class Param
		{
			public string productid;
			public int eventid;
		}

		/// <summary>
		/// -1 marks a currency the reply did not include, so 0 still counts as a real value for the
		/// has* checks below.
		/// </summary>
		public int crystal = -1;
		public int gold = -1;
		public int diamond = -1;
		public int stamp = -1;
		public List < int[] > stones;
		public int[] coupons;

		public bool hasCrystal { get { return ( !( this.crystal == -1 ) ); } }
		public bool hasGold { get { return ( !( this.gold == -1 ) ); } }
		/// <summary>
		/// hasStones needs a non-null list with at least one entry. hasCoupons checks only for
		/// null, so an empty coupons array still reports true.
		/// </summary>
		public bool hasStones { get { return ( this.stones != null && this.stones.Count > 0 ); } }
		public bool hasCoupons { get { return ( !( this.coupons == null ) ); } }
		public bool hasDiamond { get { return ( !( this.diamond == -1 ) ); } }
		public bool hasStamp { get { return ( !( this.stamp == -1 ) ); } }
	}

	// 2016.12.16 구글/애플 결제 시스템 구조로 변경.
	// cs:0044 API:901
	public class NetPurchasePrepare
	{
		public const string method = "purchasePrepare";
		public const string GoogleStore = "google";
		public const string AppleStore = "apple";

		public class Param
		{
			public string store;
			public string productid;
			public int eventid;
			
			/// <summary>
			/// Picks store at construction from UnityEngine.Application.platform: Android gives
			/// GoogleStore, IPhonePlayer gives AppleStore, and any other platform, such as the
			/// editor, gives "Unknown". store is a public field, so it can still be overwritten
			/// afterwards.
			/// </summary>
			public Param ()
			{
				if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ) this.store = GoogleStore;
				else if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ) this.store = AppleStore;
				else this.store = "Unknown";
			}
		}

		public string payload;
	}

	public class NetPurchaseCancel
	{
		public const string method = "purchaseCancel";

		public class Param
		{
			public string store;
			public string payload;
			public Param ()
			{
				// Writes "google" and "apple" inline instead of using
				// NetPurchasePrepare.GoogleStore and AppleStore, so the two sets of strings have
				// to be kept equal by hand.
				if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ) this.store = "google";
				else if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ) this.store = "apple";
				else this.store = "Unknown";
			}
		}
	}

	public class NetPurchaseComplete
	{
		public const string method = "purchaseComplete";

		public class Param
		{
			public string store;
			public string payload;
			public string receipt;
			public Param ()
			{
				// Same platform-to-store choice as NetPurchasePrepare.Param, with the store names
				// written as literals.
				if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ) this.store = "google";
				else if ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ) this.store = "apple";
				else this.store = "Unknown";
			}
		}

		/// <summary>
		/// Uses the same -1 defaults and the same has* rules as NetPurchase: stones need at least
		/// one entry, while coupons only need to be non-null.
		/// </summary>
		public int crystal = -1;
		public int gold = -1;
		public int diamond = -1;
		public int stamp = -1;
		public List < int[] > stones;
		public int[] coupons;

		public bool hasCrystal { get { return ( !( this.crystal == -1 ) ); } }
		public bool hasGold { get { return ( !( this.gold == -1 ) ); } }
		public bool hasStones { get { return ( this.stones != null && this.stones.Count > 0 ); } }
		public bool hasCoupons { get { return ( !( this.coupons == null ) ); } }
		public bool hasDiamond { get { return ( !( this.diamond == -1 ) ); } }
		public bool hasStamp { get { return ( !( this.stamp == -1 ) ); } }
	}

	//401번.
	// GameObject Stone
	public class NetRefineStone
	{
		public const string method = "refineStone";

		public class Param
		{
			public int stoneid;
		}

		public int refine;
		public int gold;
		public int[] stone;
	}

	//402번.
	// GameObject Stone
	public class NetResetStone
	{
        public const string method = "resetStone";

        public class Param
		{
			public int stoneid;
		}

        public int[] stone;
    }

	//403번.
	public class NetConsumeStone
	{
		public const string method = "consumeStone";

		public class Param
		{
			public int stoneid;
		}

		public int count;
	}

	//404번.
	public class NetRemoveStone
	{
		public const string method = "removeStone";

		public class Param
		{
			public int stoneid;
		}

		public int refine;
	}

	//405번.
	// GameObject Stone
	public class NetCreateStone
	{
		public const string method = "createStone";

		public class Param
		{
			public int mainskill;
			public List < int > subskill;
			public int count;
		}

		public int[] stone;
	}

	//328번.
	// GameObject DailyReward
	public class NetGetDailyReward
	{
        public const string method = "getDailyReward";

        /// <summary>
        /// Same fields as LoginData.LastReward and DailyReward, but these are distinct nested types
        /// and are not interchangeable with them.
        /// </summary>
        public class LastReward
		{
			public int stone;
			public int refine;
        }

        public class DailyReward
		{
			public int order;
			public long recvtime;
		}

		public DailyReward dailyreward;
		public long resettime;
		public LastReward lastreward;
    }

	//329번.
	// GameObject DailyReward
	public class NetSetDailyReward
	{
		public const string method = "setDailyReward";

		public class DailyReward
		{
			public int order;
			public long recvtime;
		}

		public DailyReward dailyreward;
		public int gold;
		public int refine;
		public int[] stone;
		public int diamond; // 2016.11.20 다이아몬드가 재화에 추가되어서 추가.
		public long resettime;
	}

	// 310번.
	// GameObject Redeem
	// 2016.09.12 코드 추가
	public class NetSetRedeemCode
	{
		public const string method = "setRedeemCode";

		public class Param
		{
			public string code;
		}

		public class Items
		{
			/// <summary>
			/// Each currency starts at -1 so the has* properties can tell an omitted amount from an
			/// amount of 0.
			/// </summary>
			public int crystal = -1;
			public int gold = -1;
			public int refine = -1;
			public int diamond = -1;
			public int[] coupons;
		}

		public int result;
		public Items items;
		public long redeemremain;

		/// <summary>
		/// Every has* property returns false when items is null. Otherwise the currencies test
		/// against -1 and coupons tests against null, so an empty coupon array reports true.
		/// </summary>
		public bool hasCrystal { get { return ( this.items != null ? !( this.items.crystal == -1 ) : false ); } }
		public bool hasGold { get { return ( this.items != null ? !( this.items.gold == -1 ) : false ); } }
		public bool hasRefine { get { return ( this.items != null ? !( this.items.refine == -1 ) : false ); } }
		public bool hasDiamond { get { return ( this.items != null ? ( !( this.items.diamond == -1 ) ) : false ); } }
		public bool hasCoupons { get { return ( this.items != null ? !( this.items.coupons == null ) : false ); } }
	}

	#endregion // shop

	#region notice

	// cs:0001 API:800
	// GameObject Notice
	public class NetEventNotice : IChatEvent
	{
		public const string method = "event_notice";

		public class Notice
		{
			public int id;
			public string body;
		}

		/// <summary>
		/// type is fixed to Notice for every instance, which is how IChatEvent consumers can tell
		/// it from chat and whisper events.
		/// </summary>
		public ChatEventType type { get { return ( ChatEventType.Notice ); } }

		// 2016.11.28 이거 이젠 DeSerialize 되기때문에 Client에서 추가해줘야 함.
		public DateTime time { get; set; }
		public List < Notice > notice;
	}
    
	#endregion // notice
}
