/*
 * Moves a loot animal over the ground toward queued waypoints and switches its animator between
 * Run and Idle. PushWaypoint adds a target and starts running. Update steps toward the top
 * waypoint on the XZ plane each frame, keeping its height, and goes idle once the stack empties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CattleView : RaidSiteLootView
{
    Animator cattleAnimator;
    public float MoveSpeed = 1f;

    /// <summary>
    /// Because this is a stack, the most recently pushed waypoint is visited first.
    /// </summary>
    Stack<Vector3> path;

    protected override void Start()
    {
        base.Start();	
        path = new Stack<Vector3>();
        cattleAnimator = lootObject.transform.GetComponentInChildren<Animator>();
        PlayAnimation("Idle");
    }

    public void PushWaypoint(Vector3 worldPos)
    {
        path.Push(worldPos);
        PlayAnimation("Run");
    }

    string currentAnim;

    public void PlayAnimation(string stateName)
    {
        if (cattleAnimator != null && currentAnim != stateName)
        {
            // Starting at a random normalized time keeps several animals out of step, and the
            // currentAnim check stops repeated calls from restarting the clip.
            cattleAnimator.Play(stateName, -1, Random.value);
            currentAnim = stateName;
        }
    }

    public void Update()
    {

        float dist = MoveSpeed * Time.deltaTime;

        while (path.Count > 0)
        {
            var target = path.Peek();
            float dx = target.x - transform.position.x;
            float dz = target.z - transform.position.z;
            float sqrDist = Mathf.Sqrt(dx * dx + dz * dz);

            if (sqrDist > .01f)
            {
                transform.LookAt(new Vector3(target.x, transform.position.y, target.z));
            }

            if (sqrDist <= dist)
            {
                transform.position = new Vector3(target.x, transform.position.y, target.z);
                // Any leftover step carries on to the next waypoint in the same frame: a 0.05 step
                // with a waypoint 0.02 away leaves 0.03.
                dist -= sqrDist;
                path.Pop();

                if (path.Count == 0)
                {
                    PlayAnimation("Idle");
                }
            }
            else
            {
                Vector3 v = transform.position;
                float f = dist / sqrDist;
                v.x += dx * f;
                v.z += dz * f;
                transform.position = v;
                break;
            }
        }

    }
}
