/*
 * Swaps a door's mesh between an open and a closed material; the IsOpen setter fetches the
 * MeshRenderer itself, so it also works when called before Start.
 */
using UnityEngine;

public class DoorControl : MonoBehaviour
{
	public Material openMaterial;
	public Material closedMaterial;

	private MeshRenderer _renderer;
	
	private bool _isOpen;
	
	public bool IsOpen
	{
		get => _isOpen;
		set
		{
			if ( !_renderer)
			{
				_renderer = GetComponent<MeshRenderer>();
			}
			_isOpen = value;
			
			_renderer.sharedMaterial = value ? openMaterial : closedMaterial;
		}
	}
	
	void Start()
	{
		_renderer = GetComponent<MeshRenderer>();
		_renderer.sortingOrder = 0;
		_renderer.material = closedMaterial;
	}
	
	void Update()
	{
		
	}
}
