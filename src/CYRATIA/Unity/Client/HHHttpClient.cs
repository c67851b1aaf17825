/*
 * Sends every game-server call as an encrypted HTTP request and hands each decrypted reply back to
 * the Unity main thread. Each Req method builds a payload, either as a typed HHProtocol request
 * serialized with Newtonsoft or as a dictionary serialized with MiniJson. It encrypts the payload
 * with EncodeAESBase64 and gives it to a fresh NetHttpClient that shares the static ReqCtx and
 * reports to ResponseData. Many calls are queued for a background thread that sends them one at a
 * time; the rest run ProcessIO on the caller's thread. ResponseData decodes the reply and queues
 * it for the one-shot delegates, and Update runs those within a per-frame time budget. ReqAuth
 * must come first to build the request context and session parameters, and GenerateKey then
 * switches the encryption secret.
 */
using UnityEngine;

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using CYRATIA;
using CYRATIA.Managed.Network;
using CYRATIA.Managed;
using CYRATIA.Managed.Security;

using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper.GameAnalytics;

using Newtonsoft.Json;
using Telnolor.Helper.MiniJson;


namespace CYRATIA.Unity.Client
{
	/// <summary>
	/// Derives from NxSingleton, so other code reaches it through HHHttpClient.instance, as
	/// GenerateKey does, and its startup and shutdown run through OnAwake, Start and
	/// OnApplicationQuit. The session state (key, secret, SessionID, ReqCtx, bInitialized) is
	/// static, so it is shared by every instance and not kept per object.
	/// </summary>
	public class HHHttpClient : NxSingleton<HHHttpClient> 
	{
		const int ResponseCoroutinePoolSize = 2;
		/// <summary>
		/// When this pool is assigned, coroutine-style responses go to its AddJob instead of
		/// StartCoroutine on this component. OnApplicationQuit stops its coroutines and clears the
		/// reference, so after quitting, Update falls back to StartCoroutine.
		/// </summary>
		[SerializeField]
		NxCoroutinePool ResponseCoroutinePools;

		/// <summary>
		/// One-shot response handler. ResponseData queues it for the next decoded reply and then
		/// resets it to null, so a caller sets it right before the request whose answer it wants.
		/// </summary>
		public System.Action<StringBuilder> ResponseDelegate;
		/// <summary>
		/// Coroutine counterpart of ResponseDelegate, cleared the same way after one reply. The
		/// IEnumerator it returns is started on the main thread by Update, not when the reply
		/// arrives.
		/// </summary>
		public System.Func<StringBuilder, IEnumerator> IEnumeratorResponseDelegate;


		/// <summary>
		/// One pending request for the worker thread: the client that will send it, the API name,
		/// and the payload, which is already encrypted and Base64-encoded.
		/// </summary>
		[Serializable]
		private class HttpRequestPool
		{
			public CYRATIA.Managed.Network.NetHttpClient client;
			public string API;
			public string Data;
		}
		/// <summary>
		/// FIFO of pending requests. AddRequestJob fills it on the caller's thread and DoWork
		/// empties it on the worker thread, and both touch it only while holding lockRequest.
		/// </summary>
		Queue<HttpRequestPool> requestPool = new Queue<HttpRequestPool>();
		object lockRequest = new object();

		/// <summary>
		/// A queued response. cb is a plain callback, callback produces a coroutine, and param
		/// holds the decoded response text. Update runs cb when it is set and starts callback only
		/// when cb is null.
		/// </summary>
		private struct eventQueue
		{
			public System.Action<StringBuilder> cb;
			public System.Func<StringBuilder, IEnumerator> callback;
			public StringBuilder param;
		}
		/// <summary>
		/// m_queuedEvents is written by QueueEvent under m_queueLock. m_executingEvents is read
		/// only inside Update, so it is used without the lock, and events move from the first queue
		/// to the second in whole batches.
		/// </summary>
		object m_queueLock = new object();
		Queue<eventQueue> m_queuedEvents = new Queue<eventQueue>();
		Queue<eventQueue> m_executingEvents = new Queue<eventQueue>();

		/// <summary>
		/// volatile, so the worker thread sees the stop request written by RequestStop on another
		/// thread instead of a cached false.
		/// </summary>
		private volatile bool _shouldStop;
		private Thread workerThread;

		/// <summary>
		/// Worker loop. Each pass takes at most one request, holding the lock only for the dequeue
		/// so callers can keep enqueuing while ProcessIO runs, then sleeps 10 ms. Requests
		/// therefore go out strictly one after another in queue order, at most about 100 per second
		/// even with a full queue. Once _shouldStop is true the loop exits after its current pass,
		/// and any jobs still queued are never sent.
		/// </summary>
		void DoWork()
		{
			while( !_shouldStop )
			{
				HttpRequestPool pool = null;
				lock( lockRequest )
				{
					if( requestPool.Count > 0 )
					{
						pool = requestPool.Dequeue();
					}
				}
				if( pool != null )
				{
					// ProcessIO runs outside the lock; a slow request delays the jobs behind it
					// but never blocks AddRequestJob.
					pool.client.ProcessIO( pool.API, pool.Data );
				}
				// The sleep runs whether or not a job was found, so an idle thread polls every 10
				// ms instead of spinning.
				Thread.Sleep( 10 );
			}
		}

		/// <summary>
		/// Sets the flag, then blocks the calling thread until the worker finishes its current
		/// ProcessIO and sleep. After this returns, no queued request is in flight. If the thread
		/// was never created it only sets the flag.
		/// </summary>
		void RequestStop()
		{
			_shouldStop = true;
			if( workerThread != null )
			{
				workerThread.Join();
			}
		}
	   
		/// <summary>
		/// Builds the thread on first use and starts it. It is called once from Start, which
		/// returns early when bInitialized is already set.
		/// </summary>
		void CreateRequestThread()
		{   
			if( workerThread == null )
			{
				// Only the field is created here; until Start runs, every Req method sees
				// workerThread as null and sends on its own thread.
				workerThread = new Thread( DoWork );
			}
			workerThread.Start();
		}

		/// <summary>
		/// Returns false without queueing when the client is null or API or Data is null or empty;
		/// the Req methods ignore the result. The caller must attach DispatchHandler and ReqContext
		/// before queueing, because DoWork only calls ProcessIO.
		/// </summary>
		bool AddRequestJob( CYRATIA.Managed.Network.NetHttpClient client, string API, string Data )
		{
			// Data is never empty for the shown callers, since EncodeAESBase64 returns empty only
			// for empty input and every payload is serialized JSON.
			if( client == null || string.IsNullOrEmpty( API ) || string.IsNullOrEmpty( Data ) )
			{
				return false;
			}

			lock( lockRequest )
			{
				requestPool.Enqueue( new HttpRequestPool() { client = client, API = API, Data = Data } );
			}
			return true;
		}


		// secret-key/api-key must be 32B
		static SessionKey ClientSessionKey = new SessionKey();
		/// <summary>
		/// Shared request settings built by InitRequestContext on the first ReqAuth. Every
		/// NetHttpClient made here gets this same object. It is null before ReqAuth and after
		/// ClearRequestContext, and requests made then carry a null context.
		/// </summary>
		static CYRATIA.Managed.Network.ServiceRequestContext ReqCtx = null;
		/// <summary>
		/// Passed with _SharedParamsG to ClientSessionKey.ImportSessionParameters in ReqAuth.
		/// </summary>
		protected const int _SharedParamsP = 83;
		protected const int _SharedParamsG = 8;

		/// <summary>
		/// Sent as ReqCtx.Version and appended after a dot to the Version string built in OnAwake.
		/// </summary>
		protected const int ProtocolVersion = 1;
		/// <summary>
		/// Secret used by both EncodeAESBase64 and DecodeAESBase64. Until GenerateKey stores a
		/// derived secret in _encryptSecret, the getter returns the built-in literal. ReqAuth's
		/// payload and its reply, decoded in ResponseData before any callback runs, use that
		/// literal; every call after GenerateKey uses the derived one.
		/// </summary>
		protected static string EncryptSecret
		{
			get
			{
				if( _encryptSecret.Equals( string.Empty ) )
				{
					return "abcd1234abcd1234abcd1234abcd1234";
				}
				else
				{
					return _encryptSecret;
				}
			}
		}
		
		/// <summary>
		/// Empty until GenerateKey runs; the EncryptSecret getter tests for exactly this empty
		/// value.
		/// </summary>
		static string _encryptSecret = string.Empty;

		/// <summary>
		/// Holds the session id in obscured form; read and write it only through SessionID, never
		/// directly.
		/// </summary>
		protected static long _SessionID = 0;
		/// <summary>
		/// The getter decrypts and the setter encrypts with whatever ClientSessionKey.Key holds at
		/// the time of the call, so a value reads back as written only while that key is unchanged.
		/// Most Req methods send this value, and ReqLogout and OnApplicationQuit treat a read of 0
		/// as no session.
		/// </summary>
		public static long SessionID
		{
			get { return CodeStage.AntiCheat.ObscuredTypes.ObscuredLong.Decrypt( _SessionID, ClientSessionKey.Key ); }
			set { _SessionID = CodeStage.AntiCheat.ObscuredTypes.ObscuredLong.Encrypt( value, ClientSessionKey.Key ); }
		}

		/// <summary>
		/// Token for the current game entry, kept in plain form unlike SessionID. The Start, End,
		/// Retry and Leave calls send _EnterGameToken, and the Retry and Leave calls send nothing
		/// while it is 0.
		/// </summary>
		protected static long _EnterGameToken = 0;
		public static long EnterGameToken
		{
			get { return _EnterGameToken; }
			set { _EnterGameToken = value; }
		}

		/// <summary>
		/// Static, so once Start has set it, a later Start on another instance returns at once
		/// without creating a second worker; OnApplicationQuit clears it.
		/// </summary>
		public static bool bInitialized = false;
		public static string Version = string.Empty;
		/// <summary>
		/// Copied from ServiceRequestContext.ConfiguredHost in OnAwake and used as ReqCtx.Host, so
		/// OnAwake must run before the first ReqAuth.
		/// </summary>
		private static string HostAddress = string.Empty;

		/// <summary>
		/// Queues a plain callback with its response text. The lock keeps this enqueue from
		/// overlapping MoveQueuedEventsToExecuting on the main thread, since requests are also
		/// processed on the worker thread.
		/// </summary>
		void QueueEvent( System.Action<StringBuilder> action, StringBuilder parm )
		{
			lock( m_queueLock )
			{
				eventQueue qEvent;
				qEvent.cb = action;
				qEvent.param = parm;
				qEvent.callback = null;
				m_queuedEvents.Enqueue( qEvent );
			}
		}

		/// <summary>
		/// Same as above for a coroutine callback. cb is left null so Update takes the coroutine
		/// branch.
		/// </summary>
		void QueueEvent( System.Func<StringBuilder, IEnumerator> action, StringBuilder parm )
		{
			lock( m_queueLock )
			{
				eventQueue qEvent;
				qEvent.cb = null;
				qEvent.param = parm;
				qEvent.callback = action;
				m_queuedEvents.Enqueue( qEvent );
			}
		}

		/// <summary>
		/// Stores both callbacks in one event; Update then runs only cb and never starts the
		/// coroutine for that event.
		/// </summary>
		void QueueEvent( System.Action<StringBuilder> action, System.Func<StringBuilder, IEnumerator> callbackEnumerator, StringBuilder parm )
		{
			lock( m_queueLock )
			{
				eventQueue qEvent;
				qEvent.cb = action;
				qEvent.param = parm;
				qEvent.callback = callbackEnumerator;
				m_queuedEvents.Enqueue( qEvent );
			}
		}

		/// <summary>
		/// Moves every queued event, in arrival order, into the executing queue in one locked step,
		/// so Update can run them without holding the lock while callbacks execute.
		/// </summary>
		void MoveQueuedEventsToExecuting()
		{
			lock( m_queueLock )
			{
				while( m_queuedEvents.Count > 0 )
				{
					eventQueue qEvent = m_queuedEvents.Dequeue();
					m_executingEvents.Enqueue( qEvent );
				}
			}
		}

		/// <summary>
		/// Runs queued responses on the main thread. With events waiting, it runs them in order
		/// until the queue empties or more than 0.1 s of real time has passed since this Update
		/// began. The check follows each event, so at least one runs per frame. Example: five
		/// events of 0.04 s each; three run (0.12 s) and two wait for the next frame. New replies
		/// are pulled in only when the executing queue is empty, so every callback waits at least
		/// one frame.
		/// </summary>
		void Update()
		{
			float fTimeBegin = Time.realtimeSinceStartup;

			if( m_executingEvents.Count > 0 )
			{
				do
				{
					eventQueue qEvent = m_executingEvents.Dequeue();
					// When both delegates are set, only cb runs.
					if( qEvent.cb != null )
					{
						// A delegate whose Target is null is dropped without running; this
						// includes delegates bound to static methods, which have no target object.
						if( qEvent.cb.Target != null )
							qEvent.cb.Invoke( qEvent.param );
					}
					else if( qEvent.callback != null && qEvent.callback.Target != null )
					{
						// Coroutine responses start on this component unless a pool is assigned,
						// in which case the pool is given the enumerator.
						if( ResponseCoroutinePools == null )
							StartCoroutine( qEvent.callback.Invoke( qEvent.param ) );
						else
							ResponseCoroutinePools.AddJob( qEvent.callback.Invoke( qEvent.param ) );
					}

					// Elapsed time is measured from the start of this Update, not per event, so
					// the 0.1 s budget covers all callbacks in the frame together.
					float fTimeEnd = Time.realtimeSinceStartup;
					float fTimeSum = fTimeEnd - fTimeBegin;
					if( 0.1f < fTimeSum )
						break;
				} while( 0 < m_executingEvents.Count );
			}
			else
			{
				// Runs only on frames where nothing was executed, so a batch that arrives is
				// always moved in one frame and executed from the next.
				MoveQueuedEventsToExecuting();
			}
		}

		/// <summary>
		/// Caps wide screens to 1280x720 full screen: a screen 1920 pixels wide is switched, one
		/// exactly 1280 wide is left as is. It also reads the configured host before any ReqAuth
		/// needs it and hides this object from the hierarchy and inspector.
		/// </summary>
		protected override void OnAwake()
		{
			if( Screen.width > 1280 )
			{
				Screen.SetResolution( 1280, 720, true );
			}

			{
				HostAddress = CYRATIA.Managed.Network.ServiceRequestContext.ConfiguredHost;
			}

			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;

			// Joins the client version and ProtocolVersion; a client version of 2.3 would give
			// "2.3.1".
			Version = string.Format( "{0}.{1}", HHClientVersion.Version, ProtocolVersion );
		}


		/// <summary>
		/// Creates and starts the worker thread, yields one frame at a time until the thread
		/// reports alive, then marks the client initialized and sets IsReady. From the moment
		/// CreateRequestThread assigns workerThread, Req methods that check it queue their jobs
		/// instead of sending directly.
		/// </summary>
		IEnumerator Start()
		{
			if( bInitialized == true )
				yield break;

			CreateRequestThread();

			// Waiting here keeps IsReady false until the worker can actually take jobs.
			while( !workerThread.IsAlive )
				yield return null;

			bInitialized = true;

			IsReady = bInitialized;
		}

		/// <summary>
		/// Shutdown order matters. A live session is logged out first; ReqLogout sends on this
		/// thread, so it does not rely on the worker. Response coroutines are then stopped, and
		/// only after that is the worker stopped and joined. The base handler runs last.
		/// </summary>
		protected override void OnApplicationQuit()
		{
			bInitialized = false;

			// SessionID is read through its decrypting getter; 0 means there is no session to
			// close.
			if( SessionID != 0 )
				ReqLogout();

			if( ResponseCoroutinePools != null )
			{
				ResponseCoroutinePools.StopAllCoroutine();
				ResponseCoroutinePools = null;
			}
			RequestStop();
			base.OnApplicationQuit();
		}

		/// <summary>
		/// Drops the shared request context so the next ReqAuth builds a fresh one, and marks the
		/// key as not generated. SessionID and the derived secret are left as they are.
		/// </summary>
		public void ClearRequestContext()
		{
			ReqCtx = null;
			isGenerateKey = false;
		}
		/// <summary>
		/// Set true by GenerateKey and false by ClearRequestContext; the private setter keeps other
		/// classes from changing it.
		/// </summary>
		public bool isGenerateKey { get; private set; }

		/// <summary>
		/// Creates the one context every request uses: POST to HostAddress with ProtocolVersion, PC
		/// platform, Steam market and logging of all requests on. Timeout is 20*60*1000, which
		/// evaluates to 1,200,000, and the pad range runs from 4441818 to 9998218.
		/// </summary>
		protected void InitRequestContext()
		{
			ReqCtx = new CYRATIA.Managed.Network.ServiceRequestContext()
			{
				PlatformType = CYRATIA.Managed.PlatformType.PC,
				Host = HostAddress,
				Method = CYRATIA.Managed.MethodType.POST,
				UserAgent = "Telnolor",
				Authorization = "FBAuth",
				Timeout = 20 * 60 * 1000,
				PadMin = 4441818,
				PadMax = 9998218,
				HMacSecret = "<HMAC_SECRET>",
				MarketType = CYRATIA.Managed.MarketType.Steam,
				SvcSecret = "<SERVICE_SECRET>",
				Version = ProtocolVersion,
				LoggingAllRequests = true,
			};
		}

		/// <summary>
		/// Feeds serverExp into ClientSessionKey, then hashes the text of the resulting key with
		/// SHA256 to form the new encryption secret. It finally flags the singleton, so from this
		/// call on, EncryptSecret returns that hash for every encode and decode. Because it uses
		/// HHHttpClient.instance, the singleton must exist when this is called.
		/// </summary>
		public static void GenerateKey( long serverExp )
		{
			ClientSessionKey.GenerateKey( serverExp );

			// EncKey Generate
			_encryptSecret = ClientSessionKey.Key.ToString().ComputeHashString( CYRATIA.Managed.HashType.SHA256 );

			// Key Generate : true
			HHHttpClient.instance.isGenerateKey = true;
		}

		/// <summary>
		/// Encrypts with EncryptSecret, passing 128 as the size argument, then Base64-encodes the
		/// result. Null or empty input returns an empty string without encrypting.
		/// </summary>
		public static string EncodeAESBase64( string value )
		{
			if( string.IsNullOrEmpty( value ) )
			{
				return string.Empty;
			}

			string strEnc = value.ToAESEncrypt( EncryptSecret, 128 );
			
			string strBase64 = strEnc.EncodeBase64();

			return strBase64;
		}

		/// <summary>
		/// Reverses EncodeAESBase64: Base64-decodes, then decrypts with the current EncryptSecret.
		/// Null, empty and the literal "UnknownAction" all yield an empty string, so such replies
		/// reach callbacks as an empty StringBuilder.
		/// </summary>
		public static string DecodeAESBase64( string value )
		{
			if( value == null )
			{
				return string.Empty;
			}

			if( string.IsNullOrEmpty( value ) || value.Equals( "UnknownAction" ) )
			{
				return string.Empty;
			}

			string strDec = value.DecodeBase64();
			string strBase64 = strDec.ToAESDecrypt( EncryptSecret, 128 );
			return strBase64;
		}


		// Common Dispatch API/ResAPI
		protected void ResponseData( string IncomingData )
		{
			if( ResponseDelegate != null )
			{
				QueueEvent( ResponseDelegate, new StringBuilder( DecodeAESBase64( IncomingData ) ) );
			}
			ResponseDelegate = null;

			if( IEnumeratorResponseDelegate != null )
			{
				QueueEvent( IEnumeratorResponseDelegate, new StringBuilder( DecodeAESBase64( IncomingData ) ) );
			}
			IEnumeratorResponseDelegate = null;

		}

		#region Authentication API

		/// <summary>
		/// Auths the network client.
		/// </summary>
		public void ReqAuth()
		{
			if( ReqCtx == null )
				InitRequestContext();

			{
			    // Repeats the import until ExpValue is nonzero, so an AuthRequest never carries a
			    // zero value.
			    do
				{
					ClientSessionKey.ImportSessionParameters( _SharedParamsP, _SharedParamsG );
				} while( ClientSessionKey.ExpValue == 0 );
			}

			HHProtocol.AuthRequest sendData = new HHProtocol.AuthRequest();
			sendData.Exp = ClientSessionKey.ExpValue;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( sendData ) );
			// Each request gets its own client; only the context and the ResponseData handler are
			// shared across clients.
			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "Auth", strData );
		}

		#endregion

		#region JoinGuest API
		/// <summary>
		/// Registers a guest account for the device. Like most requests here, it is queued once the
		/// worker exists and otherwise sent on the calling thread. DeviceInfo must be non-null,
		/// since its fields are read directly while building the request.
		/// </summary>
		public void ReqJoinGuest( HHProtocol.DeviceInfoData DeviceInfo )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.JoinGuestRequest()
			{
				DeviceUID = DeviceInfo.DeviceUID,
				DeviceInfo = DeviceInfo,
				PlatformType = DeviceInfo.PlatformType,
			} ) );
				
			CYRATIA.Managed.Network.NetHttpClient JoinGuestClient = new CYRATIA.Managed.Network.NetHttpClient();
			JoinGuestClient.DispatchHandler += ResponseData;
			JoinGuestClient.ReqContext = ReqCtx;
			// A null workerThread means Start has not run yet, so the request is sent right away
			// on this thread instead of being queued.
			if( workerThread != null )
				AddRequestJob( JoinGuestClient, "JoinGuest", strData );
			else
				JoinGuestClient.ProcessIO( "JoinGuest", strData );
		}
		#endregion

		#region Login API

		// Login Internal
		/// <param name="id">ID.</param>
		/// <param name="password">Password.</param>
		/// <param name="DeviceInfo">Device info.</param>
		public void ReqLogin( string id, string password, HHProtocol.DeviceInfoData DeviceInfo )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.LoginInternalRequest()
			{
				ID = id,
				PWD = password,
				DeviceUID = DeviceInfo.DeviceUID,
				DeviceInfo = DeviceInfo
			} ) );
				
			CYRATIA.Managed.Network.NetHttpClient LoginClient = new CYRATIA.Managed.Network.NetHttpClient();
			LoginClient.DispatchHandler += ResponseData;
			LoginClient.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( LoginClient, "LoginInternal", strData );
			else
				LoginClient.ProcessIO( "LoginInternal", strData );
		}

		// Login External		Externals
		/// <param name="DeviceInfo">Device info.</param>
		/// <param name="ServiceProviderType">Service provider type.</param>
		/// <param name="ExternalID">External UID(Unique ID).</param>
		public void ReqExternalLogin( HHProtocol.DeviceInfoData DeviceInfo, int ServiceProviderType, string ExternalID )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.LoginExternalRequest() 
			{
				DeviceInfo = DeviceInfo,
				DeviceUID = DeviceInfo.DeviceUID,
				PlatformType = DeviceInfo.PlatformType,
				SocialPlatformType = ServiceProviderType,
				ExternalID = ExternalID,
				JoinType = 1,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient LoginClient = new CYRATIA.Managed.Network.NetHttpClient();
			LoginClient.DispatchHandler += ResponseData;
			LoginClient.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( LoginClient, "LoginExternal", strData );
			else
				LoginClient.ProcessIO( "LoginExternal", strData );
		}
		// Login External	Guest
		/// <param name="DeviceInfo">Device info.</param>
		/// <param name="GuestID">Guest ID.</param>
		public void ReqGuestLogin( HHProtocol.DeviceInfoData DeviceInfo, string GuestID )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.LoginExternalGuestRequest()
			{
				DeviceInfo = DeviceInfo,
				DeviceUID = DeviceInfo.DeviceUID,
				ID = GuestID,
				PWD = GuestID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient LoginClient = new CYRATIA.Managed.Network.NetHttpClient();
			LoginClient.DispatchHandler += ResponseData;
			LoginClient.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( LoginClient, "LoginExternalGuest", strData );
			else
				LoginClient.ProcessIO( "LoginExternalGuest", strData );
		}

		#endregion

		#region Logout
		#region Logout API

		/// <summary>
		/// Does nothing without a session or a request context. Otherwise it sends Logout on the
		/// calling thread, logs the analytics event, stops the analytics session and resets
		/// SessionID to 0, so a second call is a no-op. The reset happens as soon as ProcessIO
		/// returns, not when a reply is handled.
		/// </summary>
		public void ReqLogout()
		{
			if( SessionID == 0 || ReqCtx == null )
				return;

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );

			// Dictionary payloads go through MiniJson's JSON.Serialize, so each key string is the
			// field name the server receives.
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "Logout", strData );

			HHGameAnalyticsHelper.LogEvent( "Logout", SessionID.ToString(), SessionID.ToString(), 0 );
			HHGameAnalyticsHelper.StopSession();
			SessionID = 0;
		}
		#endregion
		#endregion

		#region Create NickName
		/// <summary>
		/// Sends the nickname with the current SessionID; queued when the worker exists.
		/// </summary>
		public void ReqCreateNickName( string Nickname )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.CreateNickNameRequest()
			{
				SessionID = SessionID,
				NickName = Nickname,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "CreateNickName", strData );
			else
				client.ProcessIO( "CreateNickName", strData );
		}
		#endregion

		#region Unsuspend Account

		/// <summary>
		/// isInternal only picks the request type and API name; both carry just SessionID. Always
		/// sent on the calling thread.
		/// </summary>
		public void ReqUnsuspendAccount( bool isInternal )
		{
			string strData = string.Empty;
			string method = string.Empty;
			if( isInternal )
			{
				strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.UnsuspendAccountInternalRequest()
				{
					SessionID = SessionID
				} ) );
				method = "UnsuspendAccountInternal";
			}
			else
			{
				strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.UnsuspendAccountExternalRequest()
				{
					SessionID = SessionID
				} ) );
				method = "UnsuspendAccountExternal";
			}

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( method, strData );
		}
		#endregion

		#region RefreshSession
		#region RefreshSession API

		/// <summary>
		/// Sends only SessionID; always sent on the calling thread, like the External variant
		/// below.
		/// </summary>
		public void ReqRefreshSessionInternal()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );
			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "RefreshSessionInternal", strData );
		}

		/// <summary>
		/// Same payload as the internal refresh; only the API name differs.
		/// </summary>
		public void ReqRefreshSessionExternal()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );
			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "RefreshSessionExternal", strData );
		}
		#endregion
		#endregion	


		#region Account Divert
		/// <summary>
		/// Sends no SessionID; the accounts are identified by GuestID, ExternalID and the social
		/// platform type. Always sent on the calling thread.
		/// </summary>
		public void ReqDivertAccount( string GuestID, string ExternalID, int SocialPlatformType )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.DivertAccountRequest()
			{
				GuestID = GuestID,
				ExternalID = ExternalID,
				SocialPlatformType = SocialPlatformType,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "DivertAccount", strData );
		}
		#endregion

		#region Get Notice
		/// <summary>
		/// Sends an empty NoticeRequest, so this call carries no SessionID and can run before
		/// login.
		/// </summary>
		public void ReqNotice()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.NoticeRequest() ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "Notice", strData );
			else
				client.ProcessIO( "Notice", strData );
		}
		#endregion

		#region	Get Const Data
		/// <summary>
		/// Same empty-payload pattern as ReqNotice, queued when the worker exists.
		/// </summary>
		public void ReqConstData()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.ConstDataRequest() ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "ConstData", strData );
			else
				client.ProcessIO( "ConstData", strData );
		}
		#endregion

		#region Get UserInfo
		/// <summary>
		/// Sends only SessionID; queued when the worker exists.
		/// </summary>
		public void ReqUserInfo()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "UserInfo", strData );
			else
				client.ProcessIO( "UserInfo", strData );
		}
		#endregion

		#region Get Stage Clear Info

		/// <summary>
		/// The two ints go out as separate MatchType and StageType keys beside SessionID.
		/// </summary>
		public void ReqStageClearInfo( int MatchType, int StageType )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MatchType", MatchType );
			dic.Add( "StageType", StageType );

			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "StageClearInfo", strData );
			else
				client.ProcessIO( "StageClearInfo", strData );
		}
		#endregion

		#region Get PlayerInfo
		/// <summary>
		/// Same payload as ReqUserInfo, but always sent on the calling thread even when the worker
		/// exists.
		/// </summary>
		public void ReqPlayerInfo()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );
			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "PlayerInfo", strData );
		}
		#endregion

		#region Refresh PlayTicket
		/// <summary>
		/// Sends only SessionID; queued when the worker exists.
		/// </summary>
		public void ReqRefreshPlayTicket()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "RefreshPlayTicket", strData );
			else
				client.ProcessIO( "RefreshPlayTicket", strData );
		}
		#endregion

		#region Organize Expedition
		/// <summary>
		/// OrgExData is serialized inside the typed request by Newtonsoft, not through
		/// SerializeBasicList.
		/// </summary>
		public void ReqOrganizeExpedition( List<HHProtocol.OrganizeExpeditionInfoData> OrgExData )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.OrganizeExpeditionRequest()
			{
				SessionID = SessionID,
				OrganizeExpeditionInfo = OrgExData,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "OrganizeExpedition", strData );
			else
				client.ProcessIO( "OrganizeExpedition", strData );
		}
		#endregion

		#region Shop

		/// <summary>
		/// Sends a purchase record stamped with the local time of the call in
		/// yyyy-MM-ddTHH:mm:ss.fffK using the invariant culture, so the UTC offset is included and
		/// digits are not localized. MarketType is always Steam. ItemIdx is not sent; it only
		/// appears in the analytics event.
		/// </summary>
		public void ReqShopIAPItemPurchase( int ItemIdx, string ItemCode )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MarketType", ( int )CYRATIA.Managed.MarketType.Steam );
			dic.Add( "ItemCode", ItemCode );
			dic.Add( "PurchaseDate", System.DateTime.Now.ToString( "yyyy-MM-ddTHH:mm:ss.fffK", System.Globalization.DateTimeFormatInfo.InvariantInfo ) );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "ShopIAPItemPurchase", strData );
			else
				client.ProcessIO( "ShopIAPItemPurchase", strData );
			
			// Reads MarketType and PurchaseDate back from the dictionary, so the logged values are
			// exactly the ones sent, including the same timestamp.
			HHGameAnalyticsHelper.LogEvent( "ShopIAPItemPurchase",
				( ( MarketType )( int )( dic[ "MarketType" ] ) ).ToString(),
				string.Format( "{0} {1} [{2}]",
				ItemIdx, ItemCode, dic[ "PurchaseDate" ] ), 0 );
		}

		/// <summary>
		/// Sends the purchase token with the purchase data and signature; always sent on the
		/// calling thread. The analytics value argument is the Steam market type as a number.
		/// </summary>
		public void ReqShopIAPItemVerify(	long Token, 
											string IAPPurchaseData, string IAPPurchaseSignature	)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MarketType", ( int )CYRATIA.Managed.MarketType.Steam );
			dic.Add( "RequestPurchaseToken", Token );
			dic.Add( "IAPPurchaseData", IAPPurchaseData );
			dic.Add( "IAPPurchaseSignature", IAPPurchaseSignature );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ShopIAPItemVerify", strData );

			HHGameAnalyticsHelper.LogEvent( "ShopIAPItemVerify",
				( ( MarketType )( int )( dic[ "MarketType" ] ) ).ToString(),
				string.Empty, ( long )( int )dic[ "MarketType" ] );
		}

		/// <summary>
		/// Sends ViewCategory as an int and logs it under its ViewCategory enum name, with the same
		/// int as the event value.
		/// </summary>
		public void ReqShopItemPurchase( int ItemIdx, string ItemCode, int ViewCategory)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "ItemIdx", ItemIdx );
			dic.Add( "ItemCode", ItemCode );
			dic.Add( "ViewCategory", ViewCategory );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ShopItemPurchase", strData );

			HHGameAnalyticsHelper.LogEvent( "ShopItemPurchase",
				( ( Telnolor.HiddenHeart.ViewCategory )ViewCategory ).ToString(),
				string.Format( "ItemIdx {0}, ItemCode {1}", ItemIdx, ItemCode ), ( long )ViewCategory );
		}

		#endregion

		#region Shop Sell
		/// <summary>
		/// Wraps a single id in a one-element list and forwards to the list overload, so both paths
		/// send the same shape.
		/// </summary>
		public void ReqSellOwnedItem( int ItemType, int ItemCount, long SellOwnedItemInfo )
		{
			List<long> temp = new List<long>();
			temp.Add( SellOwnedItemInfo );
			ReqSellOwnedItem( ItemType, ItemCount, temp );
		}
		/// <summary>
		/// The id list passes through SerializeBasicList before entering the dictionary, as every
		/// list field of the dictionary payloads here does.
		/// </summary>
		public void ReqSellOwnedItem( int ItemType, int ItemCount, List< long > SellOwnedItemInfo )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "SellItemType", ItemType );
			dic.Add( "SellItemCount", ItemCount );
			dic.Add( "SellOwnedItemInfo", HHProtocolExtensions.SerializeBasicList( SellOwnedItemInfo ) );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "SellOwnedItem", strData );

			HHGameAnalyticsHelper.LogEvent( "SellOwnedItem",
				( ( Telnolor.HiddenHeart.ItemType )ItemType ).ToString(), string.Format( "ItemCount {0}", ItemCount ), ItemType );
		}
		#endregion

		#region Shop Inventory
		/// <summary>
		/// Sends the inventory type with the item's index and code; always sent on the calling
		/// thread.
		/// </summary>
		public void ReqShopInventoryPurchase( int inventoryType, int ItemIndex, string ItemCode)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "InventoryType", inventoryType );
			dic.Add( "ItemIdx", ItemIndex );
			dic.Add( "ItemCode", ItemCode );
				
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ShopInventoryPurchase", edit );

			HHGameAnalyticsHelper.LogEvent( "ShopInventoryPurchase",
				string.Format( "ItemIndex {0}, ItemCode {1}", ItemIndex, ItemCode ), string.Empty, 0 );
		}
		#endregion

		#region Limited Shop Info
		/// <summary>
		/// Sends only SessionID; always sent on the calling thread, and the call is logged to
		/// analytics.
		/// </summary>
		public void ReqLimitedShopItemInfo()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "LimitedShopItemInfo", edit );
			
			HHGameAnalyticsHelper.LogEvent( "LimitedShopItemInfo", string.Empty, SessionID.ToString(), 0 );
		}
		#endregion

		#region Get Expedition
		/// <summary>
		/// The parameter goes out under the key MatchType; queued when the worker exists.
		/// </summary>
		public void ReqGetExpeditionInfo( int _MatchType )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MatchType", _MatchType );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "GetExpeditionInfo", strData );
			else
				client.ProcessIO( "GetExpeditionInfo", strData );
		}
		#endregion

		#region Match Expedition
		/// <summary>
		/// reqPage is sent as RequestPageIdx; always sent on the calling thread.
		/// </summary>
		public void ReqMatchExpedition( int MatchType, int reqPage )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MatchType", MatchType );
			dic.Add( "RequestPageIdx", reqPage );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "MatchExpedition", strData );
		}
		#endregion

		#region Notify Enter Game

		/// <summary>
		/// Sends MatchType as an int and logs its MatchType enum name; always sent on the calling
		/// thread.
		/// </summary>
		public void ReqNotifyEnterGame( int MatchType )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MatchType", MatchType );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "NotifyEnterGame", strData );

			HHGameAnalyticsHelper.LogEvent( "NotifyEnterGame",
				( ( Telnolor.HiddenHeart.MatchType )MatchType ).ToString(), string.Empty, 0 );
		}
		#endregion


		#region Enter ScenarioGame
		/// <summary>
		/// StageInfo and EnterUsePlayItem must be non-null; an empty item list is fine. Each item
		/// becomes a dictionary with ItemIdx and ItemCode. The codes are also joined for analytics
		/// with a trailing separator: codes A and B give "A, B, ". A second analytics event
		/// carrying that list is logged only when at least one item was sent.
		/// </summary>
		public void ReqEnterScenarioGame( cgt_StageInfo StageInfo, List< HHProtocol.EnterPurchaseItemData> EnterUsePlayItem )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "StageInfoIdx", StageInfo.Idx );
			dic.Add( "StageType", StageInfo.StageType );
			dic.Add( "StageSeq", StageInfo.StageSeq );
			dic.Add( "GameDifficulty", StageInfo.GameDifficulty );
				
			System.Text.StringBuilder purchaseItemCode = new System.Text.StringBuilder();
			List< System.Object> purchaseItem = new List< System.Object>();
			int nCount = EnterUsePlayItem.Count;
			for( int i = 0; i < nCount; i++ )
			{
				Dictionary<string, object> Item = new Dictionary<string, object>();
				Item.Add( "ItemIdx", EnterUsePlayItem[ i ].ItemIdx );
				Item.Add( "ItemCode", EnterUsePlayItem[ i ].ItemCode );

				purchaseItemCode.Append( EnterUsePlayItem[ i ].ItemCode );
				purchaseItemCode.Append( ", " );
				purchaseItem.Add( Item );
			}
			dic.Add( "EnterPurchaseItem", purchaseItem );

			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EnterScenarioGame", edit );
			else
				client.ProcessIO( "EnterScenarioGame", edit );
						
			HHGameAnalyticsHelper.LogEvent( "EnterScenarioGame",
				string.Format( "{0} [{1} ({2})]", StageInfo.Idx, StageInfo.StageNameEn, ( ( StageDivisionType )( StageInfo.StageDivision ) ).ToString() ),
				string.Format( "{0} {1} {2} {3}", 
				SessionID, ( ( Telnolor.HiddenHeart.StageType )( StageInfo.StageType ) ).ToString(), StageInfo.StageSeq, ( ( StageDifficultyType )( StageInfo.GameDifficulty ) ).ToString() ), 0 );

			if( nCount > 0 )
			{
				HHGameAnalyticsHelper.LogEvent( "EnterScenarioGame",
					string.Format( "{0} [{1} ({2})] PurchaseItem", StageInfo.Idx, StageInfo.StageNameEn, ( ( StageDivisionType )( StageInfo.StageDivision ) ).ToString() ),	purchaseItemCode.ToString(), 0 );
			}
		}
		#endregion

		#region Start ScenarioMatch
		/// <summary>
		/// Sends _EnterGameToken as stored; unlike the Leave and Retry calls, it sends even when
		/// the token is 0.
		/// </summary>
		public void ReqStartScenarioMatch()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "StartScenarioMatch", strData );
			else
				client.ProcessIO( "StartScenarioMatch", strData );
		}
		/// <summary>
		/// Alternative reply handler that serves only ResponseDelegate and leaves
		/// IEnumeratorResponseDelegate untouched.
		/// </summary>
		protected void ResStartScenarioMatch( string IncomingData )
		{
			if( ResponseDelegate != null )
			{
				QueueEvent( ResponseDelegate, new StringBuilder( DecodeAESBase64( IncomingData ) ) );
			}
			ResponseDelegate = null;
		}
		#endregion

		#region End ScenarioMatch
		/// <summary>
		/// Same payload and dispatch rule as ReqStartScenarioMatch.
		/// </summary>
		public void ReqEndScenarioMatch()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EndScenarioMatch", strData );
			else
				client.ProcessIO( "EndScenarioMatch", strData );
		}
		/// <summary>
		/// Same as ResStartScenarioMatch; only ResponseDelegate is served and cleared.
		/// </summary>
		protected void ResEndScenarioMatch( string IncomingData )
		{
			if( ResponseDelegate != null )
			{
				QueueEvent( ResponseDelegate, new StringBuilder( DecodeAESBase64( IncomingData ) ) );
			}
			ResponseDelegate = null;
		}
		#endregion

		#region Leave ScenarioGame
		/// <summary>
		/// Sends zero play, hold and dead-pawn values and a null treasure list.
		/// </summary>
		public void ReqLeaveScenarioGame( int MatchResultType )
		{
			ReqLeaveScenarioGame( 0, 0, MatchResultType, null, 0 );
		}
		/// <summary>
		/// Returns without sending or logging while EnterGameToken is 0. The analytics event names
		/// the current stage from HHNetworkPlayer when one is known and falls back to "Request"
		/// otherwise. A null treasure list is logged with count 0.
		/// </summary>
		public void ReqLeaveScenarioGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData, int DeadPawnCount )
		{
			if( EnterGameToken == 0 )	// RetryScenario가 없이 One Shot이면 없을때 차루 나므로 이때 Leave를 하지 말아야 한다.
				return;

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			dic.Add( "PlayTime", PlayTime );
			dic.Add( "HoldTime", HoldTime );
			dic.Add( "DeadPawnCount", DeadPawnCount );
			dic.Add( "MatchResultType", MatchResultType );
			dic.Add( "TreasureBoxUIDData", HHProtocolExtensions.SerializeBasicList( TreasureBoxUIDData ) );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "LeaveScenarioGame", edit );
			else
				client.ProcessIO( "LeaveScenarioGame", edit );

			HHStageInfo info = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
			if( info != null && info.StageInfo != null )
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveScenarioGame",
					string.Format( "{0} [{1} ({2})]",
					info.StageInfo.Idx, info.StageInfo.StageNameEn, ( ( StageDivisionType )( info.StageInfo.StageDivision ) ).ToString() ),
					string.Format( "{0} {1} [Play/Hold {2} / {3}] Death: {4} Treasure: {5}",
					SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime, DeadPawnCount, ( TreasureBoxUIDData != null ? TreasureBoxUIDData.Count : 0 ) ), info.StageInfo.Idx );
			}
			else
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveScenarioGame", "Request",
					string.Format( "{0} {1} [Play/Hold {2} / {3}] Death: {4} Treasure: {5}", SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime, DeadPawnCount, ( TreasureBoxUIDData != null ? TreasureBoxUIDData.Count : 0 ) ), 0 );
			}
		}
		#endregion

		#region Retry EnterScenarioGame

		/// <summary>
		/// 재도전 결정후 엔터게임 요청 
		/// 엔터 토큰을 기준으로 엔터 인포를 참조해서 동일 스테이지의 참가비 모드 게임 재진입을 허가한다.
		/// </summary>
		public void ReqRetryEnterScenarioGame()
		{
			// Without an entry token there is nothing to retry, so nothing is sent or logged.
			if( EnterGameToken == 0 )
				return;

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "RetryEnterScenarioGame", edit );
			else
				client.ProcessIO( "RetryEnterScenarioGame", edit );

			HHStageInfo info = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
			if( info != null && info.StageInfo != null )
			{
				HHGameAnalyticsHelper.LogEvent( "RetryEnterScenarioGame",
					string.Format( "{0} [{1} ({2})]", info.StageInfo.Idx, info.StageInfo.StageNameEn,
					( ( StageDivisionType )( info.StageInfo.StageDivision ) ).ToString() ), "Revival", 0 );
			}
			else
			{
				HHGameAnalyticsHelper.LogEvent( "RetryEnterScenarioGame", "Request", "Revival", 0 );
			}
		}
		/// <summary>
		/// Same one-shot handling as ResStartScenarioMatch.
		/// </summary>
		protected void ResRetryEnterScenarioGame( string IncomingData )
		{
			if( ResponseDelegate != null )
			{
				QueueEvent( ResponseDelegate, new StringBuilder( DecodeAESBase64( IncomingData ) ) );
			}
			ResponseDelegate = null;
		}
		#endregion


		#region Enter COOPSkirmishGame
		/// <summary>
		/// ExpeditionUsers must be non-null, unlike ReqEnterArenaGame, which treats null as empty.
		/// Each user becomes a dictionary with a nested list of character dictionaries whose keys
		/// copy the stats one by one; a new stat is sent only once a key is added here. Nicknames
		/// are appended without a separator: users A and B give "opponent AB".
		/// </summary>
		public void ReqEnterCOOPSkirmishGame( cgt_StageInfo StageInfo, List< HHProtocol.ExpeditionUser > ExpeditionUsers )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "StageInfoIdx", StageInfo.Idx );
			dic.Add( "StageType", StageInfo.StageType );
			dic.Add( "StageSeq", StageInfo.StageSeq );
			dic.Add( "GameDifficulty", StageInfo.GameDifficulty );

			System.Text.StringBuilder opponentNickname = new System.Text.StringBuilder( "opponent " );
			List< System.Object> ExpedityUsers = new List< System.Object>();
			for( int opponentIdx = 0, opponentCount = ExpeditionUsers.Count; opponentIdx < opponentCount; opponentIdx++ )
			{
				Dictionary<string, object> User = new Dictionary<string, object>();
				User.Add( "UserInfoIdx", ExpeditionUsers[ opponentIdx ].UserInfoIdx );
				User.Add( "NickName", ExpeditionUsers[ opponentIdx ].NickName );
				opponentNickname.Append( ExpeditionUsers[ opponentIdx ].NickName );
								
				List< System.Object> ExpedityChar = new List< System.Object>();
				for( int playerIdx = 0, playerCount = ExpeditionUsers[ opponentIdx ].ExpeditionChars.Count; playerIdx < playerCount; playerIdx++ )
				{
					Dictionary<string, object> Char = new Dictionary<string, object>();
					Char.Add( "OwnedCharInfoIdx",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].OwnedCharInfoIdx );
					Char.Add( "EquipSlotIdx",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].EquipSlotIdx );
					Char.Add( "CID",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CID );
					Char.Add( "Class",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Class );
					Char.Add( "Grade",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Grade );
					Char.Add( "Level",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Level );
					Char.Add( "EXP",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].EXP );
					Char.Add( "HP",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HP );
					Char.Add( "STR",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].STR );
					Char.Add( "DEX",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].DEX );
					Char.Add( "WIS",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].WIS );
					Char.Add( "PDEF",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].PDEF );
					Char.Add( "MDEF",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].MDEF );
					Char.Add( "RESI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].RESI );
					Char.Add( "CRI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CRI );
					Char.Add( "AGI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].AGI );
					Char.Add( "ASPD",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].ASPD );
					Char.Add( "CDMG",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CDMG );
					Char.Add( "ATK",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].ATK );
					Char.Add( "HPA",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HPA );
					Char.Add( "HPR",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HPR );
					Char.Add( "CrestFrameType",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CrestFrameType );
					Char.Add( "CrestItemSlotIdxDicJson",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CrestItemSlotIdxDicJson );
					
					ExpedityChar.Add( Char );
				}
				User.Add( "ExpeditionChars", ExpedityChar );
				ExpedityUsers.Add( User );
			}
			dic.Add( "ExpeditionUsers", ExpedityUsers );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EnterCOOPSkirmishGame", edit );
			else
				client.ProcessIO( "EnterCOOPSkirmishGame", edit );

			HHGameAnalyticsHelper.LogEvent( "EnterCOOPSkirmishGame",
				string.Format( "{0} [{1}]", StageInfo.Idx, StageInfo.StageNameEn ),
				opponentNickname.ToString(), 0 );
		}
		#endregion

		#region Start COOPSkirmishMatch
		/// <summary>
		/// Sends SessionID and the current entry token; queued when the worker exists.
		/// </summary>
		public void ReqStartCOOPSkirmishMatch()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "StartCOOPSkirmishMatch", edit );
			else
				client.ProcessIO( "StartCOOPSkirmishMatch", edit );
		}
		#endregion

		#region End COOPSkirmishMatch
		/// <summary>
		/// Same payload and dispatch rule as ReqStartCOOPSkirmishMatch.
		/// </summary>
		public void ReqEndCOOPSkirmishMatch()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EndCOOPSkirmishMatch", edit );
			else
				client.ProcessIO( "EndCOOPSkirmishMatch", edit );
		}
		#endregion

		#region Leave COOPSkirmishGame
		/// <summary>
		/// Sends zero times and a null treasure list.
		/// </summary>
		public void ReqLeaveCOOPSkirmishGame( int MatchResultType )
		{
			ReqLeaveCOOPSkirmishGame( 0, 0, MatchResultType, null );
		}
		/// <summary>
		/// Same token guard and stage-or-"Request" analytics fallback as the scenario leave, but
		/// without a dead pawn count.
		/// </summary>
		public void ReqLeaveCOOPSkirmishGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData )
		{
			if( EnterGameToken == 0 )	// AutoBattle 이 구동후 runStage회수가 1회인 경우 stop후에 잠시 시간이 있어서 Leave Game이 날라가는 현상 수정
				return;

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			dic.Add( "PlayTime", PlayTime );
			dic.Add( "HoldTime", HoldTime );
			dic.Add( "MatchResultType", MatchResultType );
			dic.Add( "TreasureBoxUIDData", HHProtocolExtensions.SerializeBasicList( TreasureBoxUIDData ) );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "LeaveCOOPSkirmishGame", edit );
			else
				client.ProcessIO( "LeaveCOOPSkirmishGame", edit );

			HHStageInfo info = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
			if( info != null && info.StageInfo != null )
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveCOOPSkirmishGame",
					string.Format( "{0} [{1} ({2})]",info.StageInfo.Idx, info.StageInfo.StageNameEn, ( ( StageDivisionType )( info.StageInfo.StageDivision ) ).ToString() ),
					string.Format( "{0} {1} [Play/Hold {2} / {3}]", SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime ), 0 );
			}
			else
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveCOOPSkirmishGame", "Request",
					string.Format( "{0} {1} [Play/Hold {2} / {3}]", SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime ), 0 );
			}
		}
		#endregion

		#region	Enter Ruin Game
		/// <summary>
		/// Copies the stage fields into a typed request; always sent on the calling thread.
		/// </summary>
		public void ReqEnterRuinGame( cgt_StageInfo StageInfo )
		{
			HHProtocol.EnterRuinGameRequest param = new HHProtocol.EnterRuinGameRequest();
			param.SessionID = SessionID;
			param.StageInfoIdx = StageInfo.Idx;
			param.StageType = StageInfo.StageType;
			param.StageSeq = StageInfo.StageSeq;
			param.GameDifficulty = StageInfo.GameDifficulty;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EnterRuinGame", strData );
		}
		#endregion

		#region Start RuinMatch
		/// <summary>
		/// Typed request with SessionID and the entry token; always sent on the calling thread.
		/// </summary>
		public void ReqStartRuinMatch()
		{
			HHProtocol.StartRuinMatchRequest param = new HHProtocol.StartRuinMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "StartRuinMatch", strData );
		}
		#endregion

		#region End RuinMatch
		/// <summary>
		/// Same as ReqStartRuinMatch with the end request type.
		/// </summary>
		public void ReqEndRuinMatch()
		{
			HHProtocol.EndRuinMatchRequest param = new HHProtocol.EndRuinMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EndRuinMatch", strData );
		}
		#endregion

		#region Leave Ruin Game
		/// <summary>
		/// Req the leave ruin game.
		/// </summary>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveRuinGame( int MatchResultType )
		{
			// Sends zero times, a null treasure list and an empty string for the game state.
			ReqLeaveRuinGame( 0, 0, MatchResultType, null, string.Empty );
		}

		/// <summary>
		/// Req the leave ruin game.
		/// </summary>
		/// <param name="PlayTime">Play time.</param>
		/// <param name="HoldTime">Hold time.</param>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveRuinGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData, string CrewHPList )
		{
			if( EnterGameToken == 0 )	// RetryRuin가 없이 One Shot이면 없을때 차루 나므로 이때 Leave를 하지 말아야 한다.
				return;

			HHProtocol.LeaveRuinGameRequest param = new HHProtocol.LeaveRuinGameRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;
			param.PlayTime = PlayTime;
			param.HoldTime = HoldTime;
			param.MatchResultType = MatchResultType;
			param.TreasureBoxUIDData = TreasureBoxUIDData;
			param.GamePlayStateJson = CrewHPList;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "LeaveRuinGame", strData );
		}
		#endregion
        

		#region StandbyArenaGame

		/// <summary>
		/// Sends only SessionID in a typed request; queued when the worker exists.
		/// </summary>
		public void ReqStandbyArenaGame()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.StandbyArenaGameRequest()
			{
				SessionID = SessionID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "StandbyArenaGame", strData );
			else
				client.ProcessIO( "StandbyArenaGame", strData );
		}

		#endregion
		#region Enter ArenaGame

		/// <summary>
		/// Same structure as the COOP entry, but a null ExpeditionUsers list counts as zero users.
		/// Nicknames are joined with " &amp; ": users A and B give "with A &amp; B &amp; ", and no
		/// users give just "with ".
		/// </summary>
		public void ReqEnterArenaGame(	cgt_StageInfo StageInfo, 
										List< HHProtocol.ExpeditionUser > ExpeditionUsers )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "StageInfoIdx", StageInfo.Idx );
			dic.Add( "StageType", StageInfo.StageType );
			dic.Add( "StageSeq", StageInfo.StageSeq );
			dic.Add( "GameDifficulty", StageInfo.GameDifficulty );

			System.Text.StringBuilder opponentNickname = new System.Text.StringBuilder( "with " );
			List< System.Object> ExpedityUsers = new List< System.Object>();
			for( int opponentIdx = 0, opponentCount = ExpeditionUsers == null ? 0 : ExpeditionUsers.Count; opponentIdx < opponentCount; opponentIdx++ )
			{
				Dictionary<string, object> User = new Dictionary<string, object>();
				User.Add( "UserInfoIdx", ExpeditionUsers[ opponentIdx ].UserInfoIdx );
				User.Add( "NickName", ExpeditionUsers[ opponentIdx ].NickName );
				opponentNickname.Append( ExpeditionUsers[ opponentIdx ].NickName );
				opponentNickname.Append( " & " );
								
				List< System.Object> ExpedityChar = new List< System.Object>();
				for( int playerIdx = 0, playerCount = ExpeditionUsers[ opponentIdx ].ExpeditionChars.Count; playerIdx < playerCount; playerIdx++ )
				{
					Dictionary<string, object> Char = new Dictionary<string, object>();
					Char.Add( "OwnedCharInfoIdx",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].OwnedCharInfoIdx );
					Char.Add( "EquipSlotIdx",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].EquipSlotIdx );
					Char.Add( "CID",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CID );
					Char.Add( "Class",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Class );
					Char.Add( "Grade",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Grade );
					Char.Add( "Level",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].Level );
					Char.Add( "EXP",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].EXP );
					Char.Add( "HP",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HP );
					Char.Add( "STR",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].STR );
					Char.Add( "DEX",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].DEX );
					Char.Add( "WIS",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].WIS );
					Char.Add( "PDEF",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].PDEF );
					Char.Add( "MDEF",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].MDEF );
					Char.Add( "RESI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].RESI );
					Char.Add( "CRI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CRI );
					Char.Add( "AGI",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].AGI );
					Char.Add( "ASPD",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].ASPD );
					Char.Add( "CDMG",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CDMG );
					Char.Add( "ATK",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].ATK );
					Char.Add( "HPA",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HPA );
					Char.Add( "HPR",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].HPR );
					Char.Add( "CrestFrameType",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CrestFrameType );
					Char.Add( "CrestItemSlotIdxDicJson",
						ExpeditionUsers[ opponentIdx ].ExpeditionChars[ playerIdx ].CrestItemSlotIdxDicJson );
					
					ExpedityChar.Add( Char );
				}
				User.Add( "ExpeditionChars", ExpedityChar );
				ExpedityUsers.Add( User );
			}
			dic.Add( "ExpeditionUsers", ExpedityUsers );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EnterArenaGame", edit );
			else
				client.ProcessIO( "EnterArenaGame", edit );

			HHGameAnalyticsHelper.LogEvent( "EnterArenaGame",
				string.Format( "{0} [{1}]", StageInfo.Idx, StageInfo.StageNameEn ),
				opponentNickname.ToString(), 0 );
		}
		#endregion
		#region Start ArenaMatch

		/// <summary>
		/// Typed request with SessionID and the entry token; queued when the worker exists.
		/// </summary>
		public void ReqStartArenaMatch()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.StartArenaMatchRequest()
			{
				SessionID = SessionID,
				EnterGameToken = _EnterGameToken,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "StartArenaMatch", strData );
			else
				client.ProcessIO( "StartArenaMatch", strData );
		}
		#endregion
		#region End ArenaMatch

		/// <summary>
		/// Same as ReqStartArenaMatch with the end request type.
		/// </summary>
		public void ReqEndArenaMatch()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.EndArenaMatchRequest()
			{
				SessionID = SessionID,
				EnterGameToken = _EnterGameToken,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "EndArenaMatch", strData );
			else
				client.ProcessIO( "EndArenaMatch", strData );
		}
		#endregion

		#region Leave ArenaGame
		/// <summary>
		/// Req the leave arena game.
		/// </summary>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveArenaGame( int MatchResultType )
		{
			// Sends zero times and a null treasure list.
			ReqLeaveArenaGame( 0, 0, MatchResultType, null );
		}

		/// <summary>
		/// Req the leave arena game.
		/// </summary>
		/// <param name="PlayTime">Play time.</param>
		/// <param name="HoldTime">Hold time.</param>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveArenaGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData = null )
		{
			if( EnterGameToken == 0 )	// RetryArena가 없이 One Shot이면 없을때 차루 나므로 이때 Leave를 하지 말아야 한다.
				return;

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "EnterGameToken", _EnterGameToken );
			dic.Add( "PlayTime", PlayTime );
			dic.Add( "HoldTime", HoldTime );
			dic.Add( "MatchResultType", MatchResultType );
			dic.Add( "TreasureBoxUIDData", HHProtocolExtensions.SerializeBasicList( TreasureBoxUIDData ) );
			string edit = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			if( workerThread != null )
				AddRequestJob( client, "LeaveArenaGame", edit );
			else
				client.ProcessIO( "LeaveArenaGame", edit );

			HHStageInfo info = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
			if( info != null && info.StageInfo != null )
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveArenaGame",
					string.Format( "{0} [{1} ({2})]",info.StageInfo.Idx, info.StageInfo.StageNameEn, ( ( StageDivisionType )( info.StageInfo.StageDivision ) ).ToString() ),
					string.Format( "{0} {1} [Play/Hold {2} / {3}]", SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime ), 0 );
			}
			else
			{
				HHGameAnalyticsHelper.LogEvent( "LeaveArenaGame", "Request",
					string.Format( "{0} {1} [Play/Hold {2} / {3}]", SessionID, ( ( Telnolor.HiddenHeart.MatchResultType )MatchResultType ).ToString(), PlayTime, HoldTime ), 0 );
			}
		}
		#endregion

		#region Organize PunitiveExpedition

		/// <summary>
		/// The MatchType enum is sent as its int value, and the expedition list goes inside the
		/// typed request; always sent on the calling thread.
		/// </summary>
		public void ReqOrganizePunitiveExpedition(	MatchType _MatchType,
													List<HHProtocol.OrganizePunitiveExpeditionInfoData> OrganizeExpeditionInfo )
		{
			HHProtocol.OrganizePunitiveExpeditionRequest param = new HHProtocol.OrganizePunitiveExpeditionRequest();
			param.SessionID = SessionID;
			param.MatchType = ( int )_MatchType;
			param.OrganizeExpeditionInfo = OrganizeExpeditionInfo;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "OrganizePunitiveExpedition", strData );
		}
		#endregion

		#region EnterTutorialGame
		/// <summary>
		/// Sends empty user and item lists, not null, so Newtonsoft writes them as empty arrays.
		/// </summary>
		public void ReqEnterTutorialGame( int StateInfoIdx , int StageType, int StageSeq )
		{
			HHProtocol.EnterTutorialGameRequest param = new HHProtocol.EnterTutorialGameRequest();
			param.SessionID = SessionID;
			param.StageInfoIdx = StateInfoIdx;
			param.StageType = StageType;
			param.StageSeq = StageSeq;

			param.ExpeditionUsers = new List<HHProtocol.ExpeditionUser>();
			param.EnterPurchaseItem = new List<HHProtocol.EnterPurchaseItemData>();

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EnterTutorialGame", strData );
		}
		#endregion
		#region StartTutorialMatch
		/// <summary>
		/// Typed request with SessionID and the entry token; always sent on the calling thread.
		/// </summary>
		public void ReqStartTutorialMatch()
		{
			HHProtocol.StartTutorialMatchRequest param = new HHProtocol.StartTutorialMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "StartTutorialMatch", strData );
		}
		#endregion
		#region EndTutorialMatch
		/// <summary>
		/// Same as ReqStartTutorialMatch with the end request type.
		/// </summary>
		public void ReqEndTutorialMatch()
		{
			HHProtocol.EndTutorialMatchRequest param = new HHProtocol.EndTutorialMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EndTutorialMatch", strData );
		}
		#endregion

		#region Leave TutorialGame
		/// <summary>
		/// Req the leave tutorial game.
		/// </summary>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveTutorialGame( int MatchResultType )
		{
			// Sends zero times and a null treasure list.
			ReqLeaveTutorialGame( 0, 0, MatchResultType, null );
		}

		/// <summary>
		/// Req the leave tutorial game.
		/// </summary>
		/// <param name="PlayTime">Play time.</param>
		/// <param name="HoldTime">Hold time.</param>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveTutorialGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData )
		{
			if( EnterGameToken == 0 )
				return;

			HHProtocol.LeaveTutorialGameRequest param = new HHProtocol.LeaveTutorialGameRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;
			param.PlayTime = PlayTime;
			param.HoldTime = HoldTime;
			param.MatchResultType = MatchResultType;
			param.TreasureBoxUIDData = TreasureBoxUIDData;
		
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "LeaveTutorialGame", strData );
		}
		#endregion

		#region Enter WaveDefenseGame
		/// <summary>
		/// Reuses the scenario request type and the EnterScenarioGame API name, so the server
		/// receives it as a scenario entry; always sent on the calling thread. The Start, End and
		/// Leave wave-defense calls below reuse the scenario names the same way.
		/// </summary>
		public void ReqEnterWaveDefenseGame( cgt_StageInfo StageInfo )
		{
			HHProtocol.EnterScenarioGameRequest param = new HHProtocol.EnterScenarioGameRequest();
			param.SessionID = SessionID;
			param.StageInfoIdx = StageInfo.Idx;
			param.StageType = StageInfo.StageType;
			param.StageSeq = StageInfo.StageSeq;
			param.GameDifficulty = StageInfo.GameDifficulty;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EnterScenarioGame", strData );
		}
		#endregion
		#region Start WaveDefenseMatch
		/// <summary>
		/// Sent as StartScenarioMatch with the scenario request type.
		/// </summary>
		public void ReqStartWaveDefenseMatch()
		{
			HHProtocol.StartScenarioMatchRequest param = new HHProtocol.StartScenarioMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "StartScenarioMatch", strData );
		}
		#endregion
		#region End WaveDefenseMatch
		/// <summary>
		/// Sent as EndScenarioMatch with the scenario request type.
		/// </summary>
		public void ReqEndWaveDefenseMatch()
		{
			HHProtocol.EndScenarioMatchRequest param = new HHProtocol.EndScenarioMatchRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EndScenarioMatch", strData );
		}

		#endregion

		#region Leave WaveDefenseGame
		/// <summary>
		/// Req the leave wavedefense game.
		/// </summary>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveWaveDefenseGame( int MatchResultType )
		{
			// Sends zero times and a null treasure list.
			ReqLeaveWaveDefenseGame( 0, 0, MatchResultType, null );
		}

		/// <summary>
		/// Req the leave wavedefense game.
		/// </summary>
		/// <param name="PlayTime">Play time.</param>
		/// <param name="HoldTime">Hold time.</param>
		/// <param name="MatchResultType">Match result type.</param>
		public void ReqLeaveWaveDefenseGame( int PlayTime, int HoldTime, int MatchResultType, List<long> TreasureBoxUIDData )
		{
			// Returns while EnterGameToken is 0; otherwise sent as LeaveScenarioGame without
			// analytics.
			if( EnterGameToken == 0 )
				return;

			HHProtocol.LeaveScenarioGameRequest param = new HHProtocol.LeaveScenarioGameRequest();
			param.SessionID = SessionID;
			param.EnterGameToken = _EnterGameToken;
			param.PlayTime = PlayTime;
			param.HoldTime = HoldTime;
			param.MatchResultType = MatchResultType;
			param.TreasureBoxUIDData = TreasureBoxUIDData;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "LeaveScenarioGame", strData );
		}
		#endregion

		#region Update Tutorial Status
		/// <summary>
		/// EnterTutorialToken is always sent as 0; only the status value comes from the caller.
		/// </summary>
		public void ReqUpdateTutorialStatus( int TutorialStatus )
		{
			HHProtocol.UpdateTutorialStatusRequest param = new HHProtocol.UpdateTutorialStatusRequest();
			param.SessionID = SessionID;
			param.EnterTutorialToken = 0;
			param.TutorialStatus = TutorialStatus;
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "UpdateTutorialStatus", strData );
		}
		#endregion

		#region Mail Box
		/// <summary>
		/// Sends only SessionID; always sent on the calling thread.
		/// </summary>
		public void ReqMailBox()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "MailBox", strData );
		}

		/// <summary>
		/// MailIdx is sent under the key MailBoxIdx.
		/// </summary>
		public void ReqReceiveMailBoxItem( long MailIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "MailBoxIdx", MailIdx );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ReceiveMailBoxItem", strData );
		}

		/// <summary>
		/// The item list goes inside the typed request, serialized by Newtonsoft.
		/// </summary>
		public void ReqReceiveAllMailBoxItem( List<HHProtocol.ReceiveMailBoxItemInfo> ReceiveMailBoxItemInfo )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.ReceiveAllMailBoxItemRequest()
			{
				SessionID = SessionID,
				ReceiveMailBoxItem = ReceiveMailBoxItemInfo,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ReceiveAllMailBoxItem", strData );
		}

		/// <summary>
		/// Typed request; MailIdx becomes MailBoxIdx.
		/// </summary>
		public void ReqDeleteMailBoxItem( long MailIdx )
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.DeleteMailBoxItemRequest()
			{
				SessionID = SessionID,
				MailBoxIdx = MailIdx,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "DeleteMailBoxItem", strData );
		}
		#endregion

		#region Upgrade OwnedCharacter
		/// <summary>
		/// CID is sent under the key OwnedCharCID and logged with the SessionID.
		/// </summary>
		public void ReqUpgradeOwnedCharacter( int CID )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCharCID", CID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "UpgradeOwnedCharacter", strData );

			HHGameAnalyticsHelper.LogEvent( "UpgradeOwnedCharacter",
				CID.ToString(), SessionID.ToString(), 0 );
		}
		#endregion

		#region Platform Friends
		/// <summary>
		/// Sends only SessionID in a typed request; always sent on the calling thread.
		/// </summary>
		public void ReqPlatformFriends()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.PlatformFriendsRequest()
			{
				SessionID = SessionID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "PlatformFriends", strData );
		}
		#endregion

		#region Recommend Friends
		/// <summary>
		/// Same pattern as ReqPlatformFriends.
		/// </summary>
		public void ReqRecommendFriends()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.RecommendFriendsRequest()
			{
				SessionID = SessionID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "RecommendFriends", strData );
		}
		#endregion
		#region Invite Friend
		/// <summary>
		/// When FriendInfo is null, the Friend fields are not assigned and keep the request type's
		/// defaults.
		/// </summary>
		public void ReqInviteFriend( string NickName, int CID, int Level, HHProtocol.FriendshipInfoData FriendInfo )
		{
			HHProtocol.InviteFriendRequest param = new HHProtocol.InviteFriendRequest();
			param.SessionID = SessionID;
			param.NickName = NickName;
			param.CID = CID;
			param.Level = Level;
			if( FriendInfo != null )
			{
				param.FriendUserInfoIdx = FriendInfo.UserInfoIdx;
				param.FriendNickName = FriendInfo.NickName;
				param.FriendCID = FriendInfo.CID;
				param.FriendLevel = FriendInfo.Level;
				param.FriendReinforce = FriendInfo.Reinforce;
			}

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "InviteFriend", strData );
		}
		#endregion
		#region Accept Friend
		/// <summary>
		/// FriendshipInfoData must be non-null; its invite index and identity fields are copied
		/// into the request.
		/// </summary>
		public void ReqAcceptFriend( HHProtocol.FriendshipInfoData FriendshipInfoData )
		{
			HHProtocol.AcceptFriendRequest param = new HHProtocol.AcceptFriendRequest();
			param.SessionID = SessionID;
			param.InviteFriendInfoIdx = FriendshipInfoData.InviteFriendInfoIdx;
			param.UserInfoIdx = FriendshipInfoData.UserInfoIdx;
			param.NickName = FriendshipInfoData.NickName;
			param.CID = FriendshipInfoData.CID;
			param.Level = FriendshipInfoData.Level;
			param.Reinforce = FriendshipInfoData.Reinforce;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "AcceptFriend", strData );
		}
		#endregion
		#region Reject Friend
		/// <summary>
		/// Same fields as ReqAcceptFriend, sent to RejectFriend.
		/// </summary>
		public void ReqRejectFriend( HHProtocol.FriendshipInfoData FriendshipInfoData )
		{
			HHProtocol.RejectFriendRequest param = new HHProtocol.RejectFriendRequest();
			param.SessionID = SessionID;
			param.InviteFriendInfoIdx = FriendshipInfoData.InviteFriendInfoIdx;
			param.UserInfoIdx = FriendshipInfoData.UserInfoIdx;
			param.NickName = FriendshipInfoData.NickName;
			param.CID = FriendshipInfoData.CID;
			param.Level = FriendshipInfoData.Level;
			param.Reinforce = FriendshipInfoData.Reinforce;

			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( param ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "RejectFriend", strData );
		}
		#endregion

		#region Game Friends
		/// <summary>
		/// Sends only SessionID in a typed request.
		/// </summary>
		public void ReqGameFriends()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.GameFriendsRequest()
			{
				SessionID = SessionID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "GameFriends", strData );
		}
		#endregion

		#region Notify Data Request
		/// <summary>
		/// Sends only SessionID in a typed request.
		/// </summary>
		public void ReqNotifyDataRequest()
		{
			string strData = HHHttpClient.EncodeAESBase64( JsonConvert.SerializeObject( new HHProtocol.NotifyDataRequest()
			{
				SessionID = SessionID,
			} ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "NotifyDataRequest", strData );
		}
		#endregion


		#region Daily Attend
		/// <summary>
		/// Sends only SessionID; always sent on the calling thread.
		/// </summary>
		public void ReqDailyAttend()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "DailyAttend", strData );
		}
		#endregion
		#region Receive Daily Attend Item
		/// <summary>
		/// Same payload as ReqDailyAttend, sent to ReceiveDailyAttendItem.
		/// </summary>
		public void ReqReceiveDailyAttendItem()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ReceiveDailyAttendItem", strData );
		}
		#endregion

		#region Sell Owned Crest Item
		/// <summary>
		/// Sends the crest's index and code, then logs the code with the SessionID.
		/// </summary>
		public void ReqSellOwnedCrestItem( long OwnedCrestItemInfoIdx, string ItemCode )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCrestItemInfoIdx", OwnedCrestItemInfoIdx );
			dic.Add( "ItemCode", ItemCode );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "SellOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "SellOwnedCrestItem",
				ItemCode, SessionID.ToString(), 0 );
		}
		#endregion

		#region Enchant OwnedCrestItem
		/// <summary>
		/// DestOwnedCrestIdx must be non-null, since its Count is read for analytics after the
		/// request has been sent.
		/// </summary>
		public void ReqEnchantOwnedCrestItem( long OwnedCrestItemInfoIdx, string ItemCode, List< long > DestOwnedCrestIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCrestItemInfoIdx", OwnedCrestItemInfoIdx );
			dic.Add( "ItemCode", ItemCode );
			dic.Add( "DestOwnedCrestItemInfoIdxList", HHProtocolExtensions.SerializeBasicList( DestOwnedCrestIdx ) );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EnchantOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "EnchantOwnedCrestItem",
				ItemCode, string.Format( "{0} - # of DestOwnedCrestIdx: {1}", SessionID, DestOwnedCrestIdx.Count ), 0 );
		}
		#endregion

		#region Compound OwnedCrestItem

		/// <summary>
		/// The same "code1 + code2" text is logged in both analytics string arguments.
		/// </summary>
		public void ReqCompoundOwnedCrestItem( long OwnedCrestItemInfoIdx1, string ItemCode1, long OwnedCrestItemInfoIdx2, string ItemCode2 )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCrestItemInfoIdx1", OwnedCrestItemInfoIdx1 );
			dic.Add( "ItemCode1", ItemCode1 );
			dic.Add( "OwnedCrestItemInfoIdx2", OwnedCrestItemInfoIdx2 );
			dic.Add( "ItemCode2", ItemCode2 );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "CompoundOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "CompoundOwnedCrestItem",
				string.Format( "{0} + {1}", ItemCode1, ItemCode2 ), string.Format( "{0} + {1}", ItemCode1, ItemCode2 ), 0 );
		}
		#endregion

		#region Equip Item
		/// <summary>
		/// The slot list passes through SerializeBasicList; the char and item indices go out as
		/// plain values.
		/// </summary>
		public void ReqEquipItem( long OwnedCharIdx, long OwnedItemIdx, List<int> EquipSlotIndex )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCharInfoIdx", OwnedCharIdx );
			dic.Add( "OwnedItemInfoIdx", OwnedItemIdx );
			dic.Add( "EquipSlotIndex", HHProtocolExtensions.SerializeBasicList( EquipSlotIndex ) );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "EquipItem", strData );

			HHGameAnalyticsHelper.LogEvent( "EquipItem",
				OwnedCharIdx.ToString(), OwnedItemIdx.ToString(), 0 );
		}
		#endregion
		#region UnEquip Item
		/// <summary>
		/// Sends the two indices; always sent on the calling thread.
		/// </summary>
		public void ReqUnEquipItem( long OwnedCharInfoIdx, long OwnedItemInfoIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCharInfoIdx", OwnedCharInfoIdx );
			dic.Add( "OwnedItemInfoIdx", OwnedItemInfoIdx );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "UnEquipItem", strData );

			HHGameAnalyticsHelper.LogEvent( "UnEquipItem",
				OwnedCharInfoIdx.ToString(), OwnedItemInfoIdx.ToString(), 0 );
		}
		#endregion

		#region Form-Change OwnedCrestItem

		#region ProgressFormChangeOwnedCrestItem
		/// <summary>
		/// Sends only SessionID.
		/// </summary>
		public void ReqProgressFormChangeOwnedCrestItem()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ProgressFormChangeOwnedCrestItem", strData );
		}
		#endregion
		#region StartFormChangeOwnedCrestItem

		/// <summary>
		/// OwnedItemInfoIdx is sent under the key OwnedPersistentItemInfoIdx.
		/// </summary>
		public void ReqStartFormChangeOwnedCrestItem( int SlotIdx, long OwnedCrestItemInfoIdx, long OwnedItemInfoIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "SlotIdx", SlotIdx );
			dic.Add( "OwnedCrestItemInfoIdx", OwnedCrestItemInfoIdx );
			dic.Add( "OwnedPersistentItemInfoIdx", OwnedItemInfoIdx );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "StartFormChangeOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "StartFormChangeOwnedCrestItem",
				SessionID.ToString(), OwnedCrestItemInfoIdx.ToString(), 0 );
		}
		#endregion
		#region CancelFormChangeOwnedCrestItem
		/// <summary>
		/// Sends the crest index; logs SessionID and the index.
		/// </summary>
		public void ReqCancelFormChangeOwnedCrestItem( long OwnedCrestItemInfoIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCrestItemInfoIdx", OwnedCrestItemInfoIdx );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "CancelFormChangeOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "CancelFormChangeOwnedCrestItem",
				SessionID.ToString(), OwnedCrestItemInfoIdx.ToString(), 0 );
		}
		#endregion
		#region ReceiptFormChangeOwnedCrestItem
		/// <summary>
		/// Same payload as the cancel call, sent to ReceiptFormChangeOwnedCrestItem.
		/// </summary>
		public void ReqReceiptFormChangeOwnedCrestItem( long OwnedCrestItemInfoIdx )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "OwnedCrestItemInfoIdx", OwnedCrestItemInfoIdx );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ReceiptFormChangeOwnedCrestItem", strData );

			HHGameAnalyticsHelper.LogEvent( "ReceiptFormChangeOwnedCrestItem",
				SessionID.ToString(), OwnedCrestItemInfoIdx.ToString(), 0 );
		}
		#endregion

		#endregion

		#region Ads
		#region Req Ads
		/// <summary>
		/// Sends only SessionID and logs it.
		/// </summary>
		public void ReqPreviewAds()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "PreviewAds", strData );

			HHGameAnalyticsHelper.LogEvent( "PreviewAds",
				SessionID.ToString(), string.Empty, 0 );
		}
		#endregion

		#region Receipt Ads Item
		/// <summary>
		/// Sends the ad token given by the caller and logs it with the SessionID.
		/// </summary>
		public void ReqReceiptAdsItem( long PreviewAdsToken )
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "SessionID", SessionID );
			dic.Add( "PreviewAdsToken", PreviewAdsToken );
			string strData = HHHttpClient.EncodeAESBase64( JSON.Serialize( dic ) );

			CYRATIA.Managed.Network.NetHttpClient client = new CYRATIA.Managed.Network.NetHttpClient();
			client.DispatchHandler += ResponseData;
			client.ReqContext = ReqCtx;
			client.ProcessIO( "ReceiptAdsItem", strData );

			HHGameAnalyticsHelper.LogEvent( "ReceiptAdsItem",
				SessionID.ToString(), PreviewAdsToken.ToString(), 0 );
		}
		#endregion
		#endregion

	}
}
