/*
 * Slides two child panels, DoorLeft and DoorRight, apart or together. Initialize must be called
 * first: it stores the type, speed, callback and delay, finds the doors and sets their starting
 * positions. Update does nothing until then, because _leftDoor is still null. After the delay runs
 * out, each frame moves both doors sideways at a speed tied to the screen width. When a door
 * passes its end point, both doors snap to their final spots, IsCompleted is set and the callback
 * receives this GameObject, once.
 */
using UnityEngine;
using System;

public class TransitionDoorUI : MonoBehaviour
{
    private float _currentValue;
    private TransitionDoorType _type;
    private float _doorSpeed;
    private float _delay;
    private float _elevatorDuration;

    private RectTransform _leftDoor;
    private RectTransform _rightDoor;

    private Action<GameObject> _completedCallback;

    public TransitionDoorUI()
    {
    }

    /// <summary>
    /// Gets or sets whether the transition has progressed to the end.
    /// </summary>
    /// <value>
    /// True if completed.
    /// </value>
    public bool IsCompleted { get; set; }

    void Start()
    {
    }

    void Update()
    {
        if (!IsCompleted && _leftDoor != null)
        {
            var delta = Time.deltaTime;

            // The delay keeps counting below zero, so motion continues on every later frame.
            _delay -= delta;
            if (_delay <= 0)
            {
                // doorSpeed is the percentage of screen width moved per second: a 1080 px wide
                // screen at doorSpeed 50 gives 1080 / (100 / 50) = 540 px/s. A doorSpeed of 0
                // gives a shift of 0, and the doors never move.
                var shift = Screen.width / (100.0f / _doorSpeed);
                switch (_type)
                {
                    case TransitionDoorType.ClosedToOpen:
                        {
                            // Movement is applied in world position, while the end test below
                            // reads localPosition against the rect width.
                            _leftDoor.gameObject.transform.position += new Vector3(-shift * delta, 0, 0);
                            _rightDoor.gameObject.transform.position += new Vector3(shift * delta, 0, 0);
                            // Opening ends when either door moves more than two-thirds of its
                            // width from the centre; both doors are then snapped a full width out.
                            if (_leftDoor.gameObject.transform.localPosition.x < -_leftDoor.rect.width / 1.5f
                                || _rightDoor.gameObject.transform.localPosition.x > _rightDoor.rect.width / 1.5f)
                            {
                                IsCompleted = true;
                                _leftDoor.gameObject.transform.localPosition = new Vector3(-_leftDoor.rect.width, 0, 0);
                                _rightDoor.gameObject.transform.localPosition = new Vector3(_rightDoor.rect.width, 0, 0);
                                if (_completedCallback != null)
                                { 
                                    _completedCallback(gameObject);
                                }
                            }
                            break;
                        }
                    case TransitionDoorType.OpenToClosed:
                        {
                            _leftDoor.gameObject.transform.position += new Vector3(shift * delta, 0, 0);
                            _rightDoor.gameObject.transform.position += new Vector3(-shift * delta, 0, 0);
                            // Closing ends when either door crosses the centre; both are set to 0
                            // so they meet exactly.
                            if (_leftDoor.gameObject.transform.localPosition.x > 0f
                                || _rightDoor.gameObject.transform.localPosition.x < 0f)
                            {
                                IsCompleted = true;
                                _leftDoor.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                                _rightDoor.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                                if (_completedCallback != null)
                                {
                                    _completedCallback(gameObject);
                                }
                            }
                            break;
                        }
                    // Moves exactly as OpenToClosed does. Initialize sets no start position for
                    // this type, so the doors begin wherever they already are.
                    case TransitionDoorType.OpenToClosedElevator:
                        {
                            _leftDoor.gameObject.transform.position += new Vector3(shift * delta, 0, 0);
                            _rightDoor.gameObject.transform.position += new Vector3(-shift * delta, 0, 0);
                            if (_leftDoor.gameObject.transform.localPosition.x > 0f
                                || _rightDoor.gameObject.transform.localPosition.x < 0f)
                            {
                                IsCompleted = true;
                                _leftDoor.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                                _rightDoor.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                                if (_completedCallback != null)
                                {
                                    _completedCallback(gameObject);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// IsCompleted is not changed here, so a component that has already finished stays idle until
    /// it is set back to false.
    /// </summary>
    public void Initialize(TransitionDoorType type, float doorSpeed, Action<GameObject> completedCallback, float delay = 0.0f)
    {
        _type = type;
        _doorSpeed = doorSpeed;
        _completedCallback = completedCallback;
        _delay = delay;

        // The children must be named DoorLeft and DoorRight, or these lookups throw.
        _leftDoor = transform.Find("DoorLeft").gameObject.GetComponent<RectTransform>();
        _rightDoor = transform.Find("DoorRight").gameObject.GetComponent<RectTransform>();

        switch (type)
        {
            case TransitionDoorType.ClosedToOpen:
                {
                    _leftDoor.transform.localPosition = new Vector3(0, 0, 0);
                    _rightDoor.transform.localPosition = new Vector3(0, 0, 0);
                    break;
                }
            case TransitionDoorType.OpenToClosed:
                {
                    // Starts each door two-thirds of its width out, the same distance at which
                    // opening counts as complete.
                    _leftDoor.transform.localPosition = new Vector3(-_leftDoor.rect.width / 1.5f, 0, 0);
                    _rightDoor.transform.localPosition = new Vector3(_rightDoor.rect.width / 1.5f, 0, 0);
                    break;
                }
        }
    }
}
