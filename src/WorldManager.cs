/*
 * Publishes itself as Instance and sets global 2D gravity straight down at gravityStrength on
 * Awake.
 */
using UnityEngine;

public class WorldManager : MonoBehaviour
{
    public static WorldManager Instance { get; private set; }

    [SerializeField] private float gravityStrength = 4.905f; // ~0.5g
    public float GravityStrength => gravityStrength;

    private void Awake()
    {
        Instance = this;
        // ShipController's hover force reads this gravity.
        Physics2D.gravity = new Vector2(0f, -gravityStrength);
    }
}
