/*
 * Moves one duck target across the screen and reports its fate to a DucksManager. Init places the
 * duck just past one screen edge, facing into the screen, with a random height and speed. Update
 * moves it sideways, following a sine path when MovementType is Sine, and stops while the manager
 * is paused. A collision counts as a kill; leaving the far edge removes the duck without scoring.
 */
using UnityEngine;

public class DuckEnemy : MonoBehaviour
{
    public DuckMovement MovementType;
    public DuckEnemyConfiguration Config;

    public int Direction = 1;
    public float SineFrequency = 1f;
    public float SineScale = 1f;
    private float _speed;
    private float _height;
    private float _sineOffset;
    private float _screenWidth;

    private DucksManager _ducksManager;

    // Use this for initialization
    void Start()
    {
        
    }

    public void Init(DucksManager manager, float speed = 1f)
    {
        float offset = 2f;
        // Half the visible width plus a 2-unit margin. Example: orthographicSize 5 and aspect 1.6
        // give 10.
        _screenWidth = Camera.main.aspect * Camera.main.orthographicSize + offset;

        _ducksManager = manager;

        // Random.Range with ints excludes the upper bound, so this yields -1 or 1.
        Direction = Random.Range(0, 2) * 2 - 1;
        _height = Random.Range(Config.SpawnHeight.x, Config.SpawnHeight.y);

        // Starts at the edge opposite to the travel direction. Direction 1 starts at x = -10 in
        // the example above and moves right.
        transform.position = new Vector3(-Direction * _screenWidth, _height, transform.position.z);
        transform.localScale = new Vector3(-Direction, 1f, 1f);

        _speed = speed * Random.Range(Config.Speed.x, Config.Speed.y);
        _sineOffset = Random.Range(0f, 2f * Mathf.PI);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        Effect.CreateEffect(Config.HitEffect, transform.position);
        Kill(true);
    }


    private void Kill(bool by_player)
    {
        // Reporting runs at most once, because the manager reference is cleared after the first
        // call.
        if (_ducksManager != null)
        {
            if (by_player)
            {
                _ducksManager.AddKill(Config, transform.position);
            }
            _ducksManager.RemoveEnemy();
            // Destroy waits for the end of the frame; a second hit before then counts nothing.
            _ducksManager = null;
        }

        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (_ducksManager != null && _ducksManager.GamePaused)
            return;

        transform.position += new Vector3(Direction * _speed * Time.deltaTime, 0, 0);
        if (MovementType == DuckMovement.Sine)
        {
            // Height follows the current x, so each pass of the sine repeats every
            // 2π/SineFrequency units of x.
            transform.position = new Vector3(transform.position.x,
                _height + SineScale * Mathf.Sin(transform.position.x * SineFrequency),
                transform.position.z);
        }

        // Leaving past either edge ends the duck without a score.
        if (Mathf.Abs(transform.position.x) > _screenWidth)
        {
            Kill(false);
        }
    }
}


public enum DuckMovement
{
    Linear,
    Sine
}
