/*
 * Spawns a star particle that flies outward and then shrinks away. Add loads the Star prefab from
 * Resources, places a copy at the given point and sets its Rigidbody2D velocity from an angle in
 * degrees at speed 10. Each copy's Start coroutine then shrinks, spins and slows it until it is
 * small enough to destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Effect_Star : MonoBehaviour
{
    /// <summary>
	/// 破片を生成する
	/// </summary>
	/// <param name="posX">生成座標X</param>
	/// <param name="posY">生成座標Y</param>
	/// <param name="dir">移動方向</param>
	public static void Add (float posX, float posY, float dir)
    {
		//プレハブを読み込んでセット
		GameObject star = Resources.Load ("Prefabs/Star") as GameObject;
		float velo = 10;
        GameObject obj = Instantiate(star);
        obj.transform.localPosition = new Vector3(posX, posY, 0);

		//Velocityを計算する
		Vector2 velocity = obj.GetComponent<Rigidbody2D>().velocity;
		// The angle is converted from degrees to radians, so 90 gives a straight-up direction.
		velocity.x = Mathf.Cos (dir* Mathf.PI / 180);
		velocity.y = Mathf.Sin (dir* Mathf.PI / 180);
		
		obj.GetComponent<Rigidbody2D> ().velocity = velocity.normalized * velo;
    }

    IEnumerator Start ()
	{
		//徐々に小さく回転していく
		while(transform.localScale.x > 0.1f) {
			// From a scale of 1 it takes 22 steps of 0.9 to drop below 0.1.
			yield return new WaitForSeconds(0.01f);
			transform.localScale *= 0.9f;
			transform.Rotate(0, 0, 15f);
			gameObject.GetComponent<Rigidbody2D> ().velocity *= 0.8f;
		}

        //十分に小さくなったら消す
		Destroy(gameObject);
	}
}
