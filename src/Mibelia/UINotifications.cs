/*
 * Shows text notifications one at a time in a single bubble. Each one scales up, stays on screen
 * for a while and scales down, all in unscaled time inside Update. Notify adds to a queue; Update
 * starts the next queued item only when no notification is current, while NotifyInstantly skips
 * the queue. The appearing, displaying and disappearing flags act as a small state machine, and
 * currentScale carries over between notifications. Persistent notifications stay on screen until
 * EndNotification is called. Awake picks the text component by orientation, and Start positions
 * the bubble and creates the queue, so Notify needs Start to have run.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Mibelia {
	public class UINotifications : MonoBehaviour {
		public Transform notificationTransform;
		public TextMeshProUGUI notificationText;
		public Image bubbleImage;
		public TextMeshProUGUI notificationLandscape;
		public TextMeshProUGUI notificationPortrait;
		public float appearDuration = 0.001f;
		public float disappearDuration = 0.001f;
		/// <summary>
		/// Local Y positions for the bubble, applied in Start according to orientation.
		/// </summary>
		readonly int landscapeYPos = 612;
		readonly int portraitYPos = 430;

		Queue<NotificationData> notifications;
		NotificationData currentNotification;
		/// <summary>
		/// Starts at 1 and Start does not change it, so the first notification skips the appear
		/// phase and goes straight to displaying.
		/// </summary>
		float currentScale = 1f;
		AudioSource audioSource;

		bool appearing;
		bool displaying;
		bool disappearing;
		float currentTimer;
		//for debugging
		public int queueSize;

		private void Awake() {
            // Treats equal width and height as portrait, the same as the float ratio check in
            // Start.
            if (Screen.width > Screen.height) {
				notificationText = notificationLandscape;
				notificationPortrait.enabled = false;
			}
            else {
				notificationText = notificationPortrait;
				notificationLandscape.enabled = false;
			}
			notificationText.enabled = true;
		}

		void Start(){
			// Landscape
            if((float)Screen.width / Screen.height > 1) {
				notificationTransform.localPosition = new Vector3(notificationTransform.localPosition.x, landscapeYPos, 0f);
			} 
			// Portrait
			else
				notificationTransform.localPosition = new Vector3(notificationTransform.localPosition.x, portraitYPos, 0f);
			
			notifications = new Queue<NotificationData>();
			// Taken from UIController.instance. In this class it is used only when NotifyInstantly
			// stops playing audio.
			audioSource = UIController.instance.GetComponent<AudioSource>();

			notificationTransform.gameObject.SetActive(true);    
			notificationText.enabled = false;

			if(bubbleImage){
				bubbleImage.enabled = false;
			}
		}

		void Update(){
			// At most one queued notification is started per frame, and the return skips animating
			// until the next frame.
			if(currentNotification == null){
				// Handle notifications waiting
				if(notifications.Count > 0){
					StartNotification(notifications.Dequeue());
				}
				return;
			}

			if(appearing){
				// Has appeared so start displaying
				if(currentScale < 1f){
					// The scale grows by frame time divided by appearDuration. With the default
					// 0.001 s, any frame longer than a millisecond overshoots 1 and is clamped
					// just below, so the bubble appears in one frame.
					currentScale += Time.unscaledDeltaTime / appearDuration;
					notificationTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
				}
				if(currentScale >= 1f){
					currentScale = 1f;
					notificationTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
					appearing = false;
					displaying = true;

					// Start displaying timer

					currentTimer = 0f;
				}
			} else if(displaying){
				// Count diplay timer
				currentTimer += Time.unscaledDeltaTime;
				// Has displayed for long enough so start disappearing
				if(!currentNotification.persistent && currentTimer > currentNotification.duration){
					displaying = false;
					disappearing = true;
					currentNotification.onEndAction?.Invoke();
				}
			} else if(disappearing){
				// Has hidden so clear notification
				if(currentScale > 0f){
					currentScale -= Time.unscaledDeltaTime / disappearDuration;
					notificationTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
				}
				if(currentScale <= 0f){
					// Has finished disappearing
					currentScale = 0f;
					notificationTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
					disappearing = false;
					// Clearing the current notification lets the next Update start the next queued
					// one. currentScale stays at 0, so that one will play the appear animation.
					currentNotification = null;
					notificationText.enabled = false;
					if(bubbleImage){
						bubbleImage.enabled = false;
					}
				} 
			}

		}

		/// <summary>
		/// Only queues the notification; nothing shows until Update finds no current one. The
		/// duration is ignored for persistent notifications.
		/// </summary>
		public void Notify(string text, bool persistent = false, AudioClip clip = null, Action onStartAction = null, Action onEndAction = null, float duration = 2f){
			notifications.Enqueue(new NotificationData(text, persistent, clip, onStartAction, onEndAction, duration));
		}

		/// <summary>
		/// Calls the current notification's end action, stops the UIController audio source and
		/// replaces the current notification at once. The queue is left untouched.
		/// </summary>
		public void NotifyInstantly(string text, bool persistent = false, AudioClip clip = null, Action onStartAction = null, Action onEndAction = null, float duration = 2f){
			StopNotification();
            if (audioSource) {
				audioSource.Stop();
			}

			StartNotification(new NotificationData(text, persistent, clip, onStartAction, onEndAction, duration));
		}

		/// <summary>
		/// Empties the queue and hides the bubble immediately at scale 0, without calling any
		/// onEndAction.
		/// </summary>
		public void StopNotifications(){
			notifications.Clear();
			currentNotification = null;
			currentScale = 0f;
			notificationTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
			notificationText.enabled = false;
			if(bubbleImage){
				bubbleImage.enabled = false;
			}

			appearing = false;
			displaying = false;
			disappearing = false;
		}

		/// <summary>
		/// Only a persistent current notification can be ended here. It switches to the disappear
		/// phase and runs onEndAction, the same steps the timer takes for non-persistent ones.
		/// </summary>
		public void EndNotification(){
			if(currentNotification == null || !currentNotification.persistent) return;
			displaying = false;
			disappearing = true;
			currentNotification.onEndAction?.Invoke();
		}

		private void StartNotification(NotificationData notification){
			if(notification == null) return;
			notification.onStartAction?.Invoke();
			if(notification.clip != null){
				AudioController.PlayClip2d(notification.clip, 1f);
			}

			currentTimer = 0f;
			// A bubble that is already at full size skips the grow step and starts displaying
			// right away.
			if(currentScale < 1f){
				appearing = true;
			}
			else{
				displaying = true;
			}
			notificationText.enabled = true;
			if(bubbleImage){
				bubbleImage.enabled = true;
			}
			notificationText.text = notification.message;
			currentNotification = notification;
		}

		private void StopNotification(){
			if(currentNotification == null) return;
			currentNotification.onEndAction?.Invoke();
		}

		/// <summary>
		/// True only during the display phase, not while the bubble is growing or shrinking.
		/// </summary>
		public bool IsVisible(){
			return displaying;
		}

		public int GetQueueLength(){
			return notifications.Count;
		}

	}

	public class NotificationData {
		public string message;
		public bool persistent;
		public AudioClip clip;
		public Action onStartAction;
		public Action onEndAction;
		public float duration;

		public NotificationData(string message, bool persistent, AudioClip clip, Action onStartAction, Action onEndAction, float duration){
			this.message = message;
			this.persistent = persistent;
			this.clip = clip;
			this.onStartAction = onStartAction;
			this.onEndAction = onEndAction;
			this.duration = duration;
		}
	}
}
