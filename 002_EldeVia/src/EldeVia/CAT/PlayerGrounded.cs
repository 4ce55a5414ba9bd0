using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Controls state of trigger states through collision interaction.
	/// </summary>
	public class PlayerGrounded : MonoBehaviour
	{
		/// <summary>
		/// Gets whether or not the addressed 2D GameObject is grounded.
		/// </summary>
		public bool Grounded { get { return onGround; } }

		private string groundTag;
		private Action leaveGroundCallback;
		private Action landCallback;

		/// <summary>
		/// Public and writable; the collision callbacks set it directly without SetGrounded's
		/// change check, so they can fire repeated events.
		/// </summary>
		public bool onGround;

		private CATEventManager eventManager;
		/// <summary>
		/// Objects touched without an upward contact; keeping them apart stops their exit from
		/// clearing the grounded state.
		/// </summary>
		private List<GameObject> nonGroundCollisions;
		private List<GameObject> groundCollisions;
		private CharacterController controller;		
		/// <summary>
		/// Counts frames since the last upward CharacterController hit; hits reset it to 0.
		/// </summary>
		private int jumpCount;

		///-------------------------------------------------------------------------------------------------
		// Public
		///-------------------------------------------------------------------------------------------------

		/// <summary>
		/// Setup component.
		/// </summary>
		/// <param name="tag">Ground tag.</param>
		/// <param name="leaveGroundAction">Leave ground action.</param>
		/// <param name="landAction">Land action.</param>
		/// <param name="eventManager">Event manager.</param>
		public void Setup(string tag, Action leaveGroundAction, Action landAction, CATEventManager eventManager)
		{
			groundTag = tag;
			leaveGroundCallback = leaveGroundAction;
			landCallback = landAction;
			// The collision callbacks use these lists, so a collision before Setup throws.
			nonGroundCollisions = new List<GameObject>();
			groundCollisions = new List<GameObject>();
			controller = GetComponent<CharacterController>();
			this.eventManager = eventManager;
		}

		/// <summary>
		/// Sets grounded state to the bool value provided.
		/// </summary>
		/// <param name="grounded">If set to <c>true</c> sets the GameObject to grounded.</param>
		public void SetGrounded(bool grounded)
		{
			// Repeated calls with the same value fire no events.
			if (grounded == onGround) return;

			onGround = grounded;
			if (onGround)
			{
				if (eventManager != null) eventManager.FireEvent("Grounded", 1f);
				if (landCallback != null) landCallback();
			}
			else
			{
				if (eventManager != null) eventManager.FireEvent("Grounded", 0f);
				if (leaveGroundCallback != null) leaveGroundCallback();
			}
		}

		///-------------------------------------------------------------------------------------------------
		// Callbacks
		///-------------------------------------------------------------------------------------------------

		/// <summary>
		/// Callback to the OnCollisionEnter function for Player Ground
		/// </summary>
		/// <param name="collision">Collision information.</param>
		void OnCollisionEnter(Collision collision)
		{
			// An empty or null tag counts every collider as possible ground.
			if (!String.IsNullOrEmpty(groundTag) && collision.gameObject.tag != groundTag) return;

			bool groundHit = false;

			for (int i = 0; i < collision.contacts.Length; i++)
			{
				// Any single contact whose normal points up makes this a ground hit, even on
				// sloped or side contacts.
				if (collision.contacts[i].normal.y > 0)
				{
					groundHit = true;
				}
			}

			if (!groundHit) 
			{
				// Kept once only, so a later exit from a wall can be told apart from leaving the
				// ground.
				if (!nonGroundCollisions.Contains(collision.gameObject))
					nonGroundCollisions.Add(collision.gameObject);
				return;
			}
			else if (nonGroundCollisions.Contains(collision.gameObject))
			{
				nonGroundCollisions.Remove(collision.gameObject);
			}

			// Added without a duplicate check; one Remove on exit takes out only one entry.
			groundCollisions.Add(collision.gameObject);
			onGround = true;
			if (eventManager != null) eventManager.FireEvent("Grounded", 1f);
			if (landCallback != null) landCallback();
		}	

		/// <summary>
		/// Callback to the OnCollisionEnter2D function for Player Ground
		/// </summary>
		/// <param name="collision">Collision information.</param>
		void OnCollisionEnter2D(Collision2D collision)
		{
			if (!String.IsNullOrEmpty(groundTag) && collision.gameObject.tag != groundTag) return;

			bool groundHit = false;

			for (int i = 0; i < collision.contacts.Length; i++)
			{
				if (collision.contacts[i].normal.y > 0)
				{
					groundHit = true;
				}
			}

			if (!groundHit) 
			{
				if (!nonGroundCollisions.Contains(collision.gameObject))
					nonGroundCollisions.Add(collision.gameObject);
				return;
			}
			else if (nonGroundCollisions.Contains(collision.gameObject))
			{
				nonGroundCollisions.Remove(collision.gameObject);
			}

			groundCollisions.Add(collision.gameObject);
			onGround = true;
			if (eventManager != null) eventManager.FireEvent("Grounded", 1f);
			if (landCallback != null) landCallback();
		}	

		/// <summary>
		/// Callback to the OnCollisionExit function for Player Ground
		/// </summary>
		/// <param name="collision">Collision information.</param>
		void OnCollisionExit(Collision collision)
		{
			if (!String.IsNullOrEmpty(groundTag) && collision.gameObject.tag != groundTag) return;

			// Leaving an object that was never ground is ignored; leaving the last touched ground
			// clears the grounded state.
			if (nonGroundCollisions.Contains(collision.gameObject) && !groundCollisions.Contains(collision.gameObject))
			{
				nonGroundCollisions.Remove(collision.gameObject);
				return;
			}

			groundCollisions.Remove(collision.gameObject);
			if (groundCollisions.Count > 0) return;
			onGround = false;
			if (eventManager != null) eventManager.FireEvent("Grounded", 0f);
			if (leaveGroundCallback != null) leaveGroundCallback();
		}	

		/// <summary>
		/// Callback to the OnCollisionExit2D function for Player Ground
		/// </summary>
		/// <param name="collision">Collision information.</param>
		void OnCollisionExit2D(Collision2D collision)
		{
			if (!String.IsNullOrEmpty(groundTag) && collision.gameObject.tag != groundTag) return;

			if (nonGroundCollisions.Contains(collision.gameObject) && !groundCollisions.Contains(collision.gameObject))
			{
				nonGroundCollisions.Remove(collision.gameObject);
				return;
			}

			groundCollisions.Remove(collision.gameObject);
			if (groundCollisions.Count > 0) return;
			onGround = false;
			if (eventManager != null) eventManager.FireEvent("Grounded", 0f);
			if (leaveGroundCallback != null) leaveGroundCallback();
		}	

		/// <summary>
		/// Callback to the OnControllerColliderHit function for Player Ground
		/// </summary>
		/// <param name="hit">Hit collision information.</param>
		void OnControllerColliderHit(ControllerColliderHit hit)
		{
			// CharacterController hits only come while Move runs; a hit with no upward normal
			// leaves the ground only when no upward hit came in the previous frame.
			if (hit.normal.y > 0)
			{
				jumpCount = 0;
				if (!onGround)
				{
					onGround = true;
					if (eventManager != null) eventManager.FireEvent("Grounded", 1f);
					if (landCallback != null) landCallback();
				}
			}
			else if (onGround && jumpCount > 1)
			{
				onGround = false;
				if (eventManager != null) eventManager.FireEvent("Grounded", 0f);
				if (leaveGroundCallback != null) leaveGroundCallback();
			} 
		}


		/// <summary>
		/// Update callback.
		/// </summary>
		void Update()
		{
			if (controller != null)
			{
				jumpCount++;
				// With no upward hit since the previous frame, the player counts as airborne.
				// PlayerController3D moves down every frame, so a grounded player keeps resetting
				// this counter.
				if (jumpCount > 1 && onGround) 
				{
					onGround = false;
					if (eventManager != null) eventManager.FireEvent("Grounded", 0f);
					if (leaveGroundCallback != null) leaveGroundCallback();
				}
			}
		}
	}
}
