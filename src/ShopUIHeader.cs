/*
 * Collapsible section header: Start hooks its child toggle to ToggleItemShow, which swaps the open
 * or closed icon, shows or hides every registered row and scrolls the list to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopUIHeader : MonoBehaviour
{
	Toggle _toggle;
	ToggleGroup _toggleGroup;

	public Sprite openImage;
	public Sprite closedImage;

	List<ShopUIBinding> _shopItems = new List<ShopUIBinding>();

	bool _isOn = true;

	public void Start()
	{
		_toggle = transform.Find("Toggle").GetComponent<Toggle>();
		_toggle.onValueChanged.AddListener(ToggleItemShow);
		_toggle.group = _toggleGroup;
		_toggle.isOn = _isOn;

		ToggleItemShow(_toggle.isOn);
	}

	public void ToggleItemShow(bool show)
	{
		Image indicator = _toggle.transform.Find("Background/Checkmark").GetComponent<Image>();
		indicator.sprite = show ? openImage : closedImage;

		foreach (ShopUIBinding shopItem in _shopItems)
		{
			shopItem.gameObject.SetActive(show);
		}

		// Expects the object three levels up to hold a child named Scrollbar Vertical; a value of
		// 1 is the top for the default bottom-to-top direction.
		Scrollbar scrollbar = transform.parent.parent.parent.Find("Scrollbar Vertical").GetComponent<Scrollbar>();
		scrollbar.value = 1;
	}

	public void SetHeaderText(string value)
	{
		TMPro.TextMeshProUGUI header = transform.Find("ItemName").GetComponent<TMPro.TextMeshProUGUI>();
		header.text = value;
	}

	public void SetHeaderColor(Color color)
	{
		Image background = GetComponent<Image>();
		background.color = color;
	}

	/// <summary>
	/// Only takes effect if called before Start, which reads both values once.
	/// </summary>
	public void SetToggleGroup(ToggleGroup group, bool isOn = false)
	{
		_toggleGroup = group;
		_isOn = isOn;
	}

	public void AddShopItemToHeader(ShopUIBinding shopItem)
	{
		_shopItems.Add(shopItem); 
	}

	public void RefreshShopItems()
	{
		foreach (ShopUIBinding item in _shopItems)
		{
			item.RefreshUI();
		}
	}
}
