namespace CyroNor.TunerLife {

	using System;
	using System.Timers;
	using System.Collections.Generic;
	using CyroNor.TunerLife.Net;
	using ServerEventHandler = CyroNor.TunerLife.Net.Server.ServerEventHandler;
	
	using UnityEngine;
	
	/// <summary>
	/// Holds server callbacks until a later ProcessEventQueue call, so handlers run on the thread
	/// that drains the queue.
	/// </summary>
	public class ServerEventQueueMonoBehaviour : MonoBehaviour {
		
		protected Queue<EventQueueElement> mEventQueue = new Queue<EventQueueElement>();
		
		protected sealed class EventQueueElement {
			public Action<DataEventArgs> handler;
			public DataEventArgs args;
			public EventQueueElement(Action<DataEventArgs> handler, DataEventArgs args) {
				this.handler = handler;
				this.args = args;
			}
		}
		
		/// <summary>
		/// The returned listener only enqueues; the handler runs later, when ProcessEventQueue is
		/// called.
		/// </summary>
		protected ServerEventHandler CreateQueuedListener(Action<DataEventArgs> handler) {
			return new ServerEventHandler(
				(e) => {
					lock(mEventQueue) mEventQueue.Enqueue(new EventQueueElement(handler, e));
				}
			);
		}
		
		protected void ProcessEventQueue() {
			while(true) {
				EventQueueElement element;
				// The listeners enqueue on the connection's reading thread.
				lock(mEventQueue) {
					if(mEventQueue.Count == 0) return;
					element = mEventQueue.Dequeue();
				}
				try {
					// Exceptions are logged and passed over, so one failing handler does not stop
					// the rest of the queue from draining.
					element.handler.DynamicInvoke(element.args);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
		
	}
	
}
