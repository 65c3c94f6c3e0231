/*
 * Holds the overlay's SpriteRenderer and a child named PowerupCursor that gadgets clone as
 * cursors; Setup must run before either property is read.
 */
using UnityEngine;

public class PowerupOverlay : MonoBehaviour
{
	private SpriteRenderer _overlay;
	public SpriteRenderer _cursorTemplate;
	
	public void Setup()
	{
		_overlay = GetComponent<SpriteRenderer>();
		_cursorTemplate = transform.Find("PowerupCursor").GetComponent<SpriteRenderer>();
	}

	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
	
	public SpriteRenderer Overlay => _overlay;
	public SpriteRenderer CursorTemplate => _cursorTemplate;
}
