/*
 * Collects incoming map-layer fragments and applies them on Unity's main thread in session order.
 * AddSessionFrame only enqueues under a lock. Update drains that queue: 'session_updates' payloads
 * are filed by session id, 'updates' payloads go to a permanent list, and a 'complete' moves its
 * session to the sorted ready set. LateUpdate applies the permanent payloads every frame and at
 * most one ready session, lowest id first, then stores that session's id in App.sessionID.
 */
using System.Collections.Generic;
using System.Linq;
using static T2Profiler;
using UnityEngine;

public class SessionManager : MonoBehaviour {
	private class SessionFrameFragment {
		public string protocol;
		public string topic;
		public SessionFrame frame;
	}

	private readonly Queue<SessionFrameFragment> fragments = new Queue<SessionFrameFragment>();
	/// <summary>
	/// Holds one past the last completed session id, so sessionCursor - 1 is the last completed id.
	/// </summary>
	private uint sessionCursor = 0;
	private readonly Dictionary<uint, LinkedList<byte[]>> activeSessions = new Dictionary<uint, LinkedList<byte[]>>();
	private readonly SortedDictionary<uint, LinkedList<byte[]>> readySessions = new SortedDictionary<uint, LinkedList<byte[]>>();
	/// <summary>
	/// Payloads that belong to no session; they are applied and emptied on every LateUpdate.
	/// </summary>
	private readonly LinkedList<byte[]> permanentSession = new LinkedList<byte[]>();

	
	/// <summary>
 	/// This method is called by Unity and executed before the first frame.
	/// </summary>
	private void Start()
	{
		App.sessionManager = this;
	}
		
	public void AddSessionFrame(string protocol, string topic, SessionFrame frame)
	{
		SessionFrameFragment frag = new SessionFrameFragment { protocol = protocol, topic = topic, frame = frame };
		lock (fragments)
		{
			fragments.Enqueue(frag);
		}
	}

	private void ProcessLayerFragment(SessionFrameFragment fragment) {
		var frame = fragment.frame;
		var topic = fragment.topic;

		switch (topic) {
			case "session_updates": {
				// With the cursor at 5, ids 4 and 5 pass silently and id 3 logs this error, but
				// its payload is still stored below.
				if (frame.SessionId > 0 && frame.SessionId + 1 < sessionCursor) {
					AppConsole.LogError(
						"Received a 'session_updates' fragment for session " +
						$"#{frame.SessionId}, expected either " +
						$"#{sessionCursor - 1} or #{sessionCursor}. This " +
						"should not have happened."
					);
				}
	
				// While the cursor is 0, sessionCursor - 1 wraps to uint.MaxValue.
				if (frame.SessionId == sessionCursor - 1) {
					AppConsole.LogWarning(
						$"Received the session #{frame.SessionId} twice, " +
						"just a heads up."
					);
				}

				if (!activeSessions.ContainsKey(frame.SessionId)) {
					activeSessions[frame.SessionId] = new LinkedList<byte[]>();
				}

				if (activeSessions.ContainsKey(frame.SessionId)) {
					activeSessions[frame.SessionId].AddLast(frame.Payload);
				}
				break;
			}

			case "updates": {
				lock (permanentSession) {
					permanentSession.AddLast(frame.Payload);
				}
				break;
			}

			case "complete": {
				// Completing #4 moves its payloads to readySessions and sets the cursor to 5. A
				// 'complete' for an unknown id is ignored.
				if (activeSessions.ContainsKey(frame.SessionId)) {	
					readySessions[frame.SessionId] = activeSessions[frame.SessionId];
					sessionCursor = frame.SessionId + 1;
					activeSessions.Remove(frame.SessionId);
				}
				break;
			}

			default: {
				AppConsole.LogWarning(
					"Received data on the topic '" + fragment.topic + "' we don't " +
					"recognize."
				);
				break;
			}
		}
	}

	/// <summary>
	/// Runs with the fragments lock held by Update. Fragments of any protocol other than 'layer'
	/// are dropped.
	/// </summary>
	private void ProcessFragments() {
		while (fragments.Count > 0) {
			SessionFrameFragment fragment = fragments.Dequeue();
			if (fragment.protocol == "layer")
				ProcessLayerFragment(fragment);
		}
	}
	
	/* Called by Unity once per frame, before rendering the UI. */
	private void Update() {
		lock (fragments) {
			ProcessFragments();
		}
	}

	/// <summary>
	/// Every layer is CBOR-decoded and parsed before any layer is applied.
	/// </summary>
	private void ProcessSession(LinkedList<byte[]> session) {

		MapLayer[] mapLayers = new MapLayer[session.Count];

		using (Profile("session_manager/process_session/decode_layers"))
		{
			int index = 0;
			foreach (byte[] buffer in session) {
				mapLayers[index] =
					Dahomey.Cbor.Cbor.Deserialize<MapLayer>(buffer);
				index++;
			}
		}

		using (Profile("session_manager/process_session/load_layers"))
		{
			foreach (var layer in mapLayers) {
				MapLoaderUtils.ParseLayer(layer.Name, layer.Content, true);
			}
		}
		
		using (Profile("session_manager/process_session/apply_layers"))
		{
			foreach (var layer in mapLayers) {
				MapLoaderUtils.ApplyLayer(layer.Name);
			}
		}
	}

	private void ProcessPermanentSession() {
		using (Profile("session_manager/process_session"))
		{
			ProcessSession(permanentSession);
		}
		permanentSession.Clear();
	}
		
	/* Called by Unity on a per-frame basis, but after every object and animation in the scene has been updated. */
	private void LateUpdate() {
		using (Profile("session_manager/late_update"))
		{
			lock (permanentSession) {
				this.ProcessPermanentSession();
			}
		
			// Only one ready session is applied per frame, so ready sessions #3 and #4 take two
			// frames.
			if (readySessions.Count > 0) {
				uint sessionId = readySessions.Keys.First();
				using (Profile("session_manager/process_session"))
				{
					ProcessSession(readySessions[sessionId]);
				}
				readySessions.Remove(sessionId);
				App.sessionID = sessionId;
			}
		}
	}
}
