/*
 * Runs a test object through a move, squash, recover and idle cycle each frame: it accelerates
 * toward destination, squashes toward squashAmount and back to zero while lifting its height, then
 * writes position and a stretched scale to the transform.
 */
using UnityEngine;

public class testblocksquash : MonoBehaviour {
	int idle_state = 0;
	int move_state = 1;
	int squash_state = 2;
	int normalizing_state = 3;
	public int state;
	public float timeMul;
	public float moveSpeed;
	public float squashSpeed;
	public float squashAmount;
	public float acceleration;
	public Vector2 destination;
	public Vector2 position;
	public float curSquash;
	public float destSquash;

	// Update is called once per frame
	void Update () {
		// timeMul scales frame time, so 0 freezes the object and 2 runs it twice as fast.
		float dt = Time.deltaTime * timeMul;
		if (state == move_state) {
			// Speed keeps growing while moving and nothing here resets it, so each later move
			// starts faster.
			moveSpeed += acceleration * dt;
			position = Vector2.MoveTowards (position, destination, dt * moveSpeed);
			if (Mathf.Approximately (position.x, destination.x) && Mathf.Approximately (position.y, destination.y)) {
				destSquash = squashAmount;
				state = squash_state;
			}
		} else if (state == squash_state) {
			curSquash = Mathf.MoveTowards (curSquash, destSquash, dt * squashSpeed);
			// Lifts the object by half a block per unit of squash: squash 0.2 raises it by 0.1 of
			// BLOCK_SIZE.
			float amount = curSquash * Constants.BLOCK_SIZE * 0.5f;
			position = new Vector2 (destination.x, destination.y + amount);
			if (Mathf.Approximately (curSquash, destSquash)) {
				state = normalizing_state;
				destSquash = 0;
			}
		} else if (state == normalizing_state) {
			curSquash = Mathf.MoveTowards (curSquash, destSquash, dt * squashSpeed);
			float amount = curSquash * Constants.BLOCK_SIZE * 0.5f;
			position = new Vector2 (destination.x, destination.y + amount);
			if (Mathf.Approximately (curSquash, destSquash)) {
				state = idle_state;
				destSquash = 0;
			}
		} else if (state == idle_state) {
			if (!(Mathf.Approximately (position.x, destination.x) && Mathf.Approximately (position.y, destination.y))) {
				state = move_state;
			}
		}
		gameObject.transform.position = position;
		// Squash widens x and shrinks y by the same amount: squash 0.3 gives scale 1.3 by 0.7.
		float scale_x = 1 + curSquash * 1;
		float scale_y = 1 - curSquash * 1;
		gameObject.transform.localScale = new Vector2 (scale_x, scale_y);
	}
}
