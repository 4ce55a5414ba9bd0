/*
 * Moves the player in side-scrolling or top-down mode from the input values and speed inherited
 * from PlayerControllerBase. Run picks the movement mechanism once: a CharacterController, or,
 * with use2DColliders, a Rigidbody2D plus PlayerGrounded, with ground contact found by a downward
 * 2D raycast. FixedUpdate builds a movement vector from the inputs each physics step and applies
 * it through that mechanism.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Player")]
    [CATDescription("Adds 2D player controller behaviour.", "walkSpeed: Walking Speed multiplier for forces acting on the player while walking.",
    "runSpeed: Running Speed multiplier for forces acting on the player while running.",
    "turnSpeed: Turn speed while in Top Down mode.","controlMode: Should the controller use Top Down or Side Scroll mode?",
    "use2DColliders: Turn on to interact with 2D colliders.","height2D: The character height to use when 2D colliders are enabled.",
    "jumpControl: How much control will be retained while jumping.")]
    public class PlayerController2D : PlayerControllerBase
    {
        [Tooltip("Should the controller use Top Down or Side Scroll mode?")]
        public ControllerMode2D controlMode;

        [Tooltip("Turn on to interact with 2D colliders.")]
        public bool use2DColliders;

        [Tooltip("The character height to use when 2D colliders are enabled.")]
        public Values.FloatValue height2D = new Values.FloatValue(1);

        CharacterController controller;
        private Vector3 moveVector;
        float lastTurnInput;

        Rigidbody2D rigidBody;
        PlayerGrounded grounded;
        ContactFilter2D filter2D = new ContactFilter2D();
        /// <summary>
        /// Reused raycast buffer, so at most 20 hits are considered per step.
        /// </summary>
        RaycastHit2D[] hits2D = new RaycastHit2D[20];

        public override Deferred Run(CATContext context)
        {
            if(IsRunning) {return base.Run(context);}
            var toReturn = base.Run(context);
            // Only the components for the chosen mode are fetched or added. FixedUpdate branches
            // on the same flag to pick which of them it uses.
            if(!use2DColliders)
            {
                controller = playerObject.GetOrAddComponent<CharacterController>();
            }
            else
            {
                rigidBody = playerObject.GetOrAddComponent<Rigidbody2D>();
                grounded = playerObject.GetOrAddComponent<PlayerGrounded>();
            }
            
            return toReturn;
        }

        void FixedUpdate()
        {
            if(!IsRunning) {return;};
            
            // Starting from down adds a constant downward component scaled by speed, so the player
            // is always pushed toward the ground.
            moveVector = Vector3.down;
            if(controlMode == ControllerMode2D.SideScrollMode)
            {
                moveVector += Vector3.right * walkInput;
            }
            else
            {
                // Top-down turning happens once per change of turn input, not once per step.
                // Holding 1 rotates by turnSpeed degrees once, while 1, 0, 1 rotates twice.
                if(turnInput != 0 && turnInput != lastTurnInput)
                {
                    playerObject.transform.Rotate(playerObject.transform.up, turnInput * turnSpeed.GetValue(cachedContext));
                }

                lastTurnInput = turnInput;
                
                moveVector += playerObject.transform.forward * walkInput;
                moveVector += playerObject.transform.right * strafeInput;
            }

            if(!use2DColliders)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed step length.
                controller.Move(moveVector * currentSpeed * Time.deltaTime);
                currentVelocity = controller.velocity;
            }
            else
            {
                var heightAdjust =height2D.GetValue(cachedContext);
                playerObject.transform.position += moveVector * currentSpeed * Time.deltaTime;
                // Casts down from the player's position, up to height2D. Hits on the player's own
                // collider are skipped when picking the closest.
                int hits = Physics2D.Raycast(playerObject.transform.position, Vector2.down, filter2D, hits2D, heightAdjust);
                var closest = heightAdjust;
                for(int i =0; i < hits; i++)
                {
                    var hit = hits2D[i];
                    if(hit.collider.gameObject == playerObject){continue;}

                    if(hit.distance < closest)
                    {
                        closest = hit.distance; 
                    }
                }

                // A hit closer than height2D means grounded, and the player is lifted to sit
                // exactly height2D above it. Example: height 1 with a hit at 0.8 lifts it by 0.2,
                // then any downward velocity is cancelled. A hit at exactly height2D counts as not
                // grounded.
                if(closest != heightAdjust)
                {
                    grounded.SetGrounded(true);
                    playerObject.transform.position = new Vector3(playerObject.transform.position.x, playerObject.transform.position.y + (heightAdjust - closest), playerObject.transform.position.z);
                    if(rigidBody.velocity.y < 0)
                    {
                        rigidBody.velocity = new Vector2(rigidBody.velocity.x, 0);
                    }
                }
                else
                {
                    grounded.SetGrounded(false);
                }
                
            }
        }
    }
}
