/*
 * A criterion that counts how often a UserStats stat meets a comparison against Value1, or lies
 * between Value1 and Value2. It is complete once that count reaches RepeatCount. Initialise loads
 * the saved count under a key built from the parent id and the criterion id, and UpdatePref writes
 * it back under the same key.
 */
using UnityEngine;

public class UserStatCriteria : BaseCriteria {
	public int CurrentCount;
	public string CriteriaId;
	public UserStatId StatId;
	public UserStatScope StatScope;
	public UserStatEquality Equality;
	public int Value1;
	public int Value2;
	[Range(1, int.MaxValue)]
	public int RepeatCount;

	private UserStats _stats;
	private UserInventory _inventory;
	private string _parentId;

	public UserStatCriteria() {
	}

	public bool Completed {
		get { 
			return CurrentCount >= RepeatCount;
		}
	}

	public override string Id {
		get {
			return CriteriaId;
		}
		set {
			CriteriaId = value;
		}
	}

	public override UserStats Stats {
		get {
			return _stats;
		}
		set {
			_stats = value;
		}
	}

	public override UserInventory Inventory {
		get {
			return _inventory;
		}
		set {
			_inventory = value;
		}
	}

	public string ParentId  {
		get {
			return _parentId;
		}
		set {
			_parentId = value;
		}
	}

	/// <summary>
	/// Each call where the comparison holds adds one to CurrentCount, so the same stat value
	/// checked twice counts twice. A stat with no value returns false without counting. Between
	/// excludes both bounds: with Value1 2 and Value2 5, only 3 and 4 count.
	/// </summary>
	public override bool Check() {
		int? statLevel = _stats.GetStat(StatId, StatScope);
		if(!statLevel.HasValue) {
			return false;
		}

		switch(Equality) {
		case UserStatEquality.LessThan:
			if(statLevel.HasValue && statLevel.Value < Value1) CurrentCount++;
			break;
		case UserStatEquality.EqualTo:
			if(statLevel.Value == Value1 && statLevel.HasValue) CurrentCount++;
			break;
		case UserStatEquality.MoreThan:
			if(statLevel.HasValue && statLevel.Value > Value1) CurrentCount++;
			break;
		case UserStatEquality.Between:
			if(statLevel.HasValue && statLevel.Value > Value1) {
				if(statLevel.HasValue && statLevel.Value < Value2) CurrentCount++;
			}

			break;
		default:
			break;
		}

		if(Completed) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Relies on the parent id stored by Initialise for its key. The count is passed to
	/// PlayerPrefs.SetInt without a PlayerPrefs.Save call.
	/// </summary>
	public override void UpdatePref() {
		string key = string.Format("criteria_{0}_{1}", _parentId, Id);
		PlayerPrefs.SetInt(key, CurrentCount);
	}

	/// <summary>
	/// Must run before Check or UpdatePref, since it sets the parent id used in the key. A count
	/// that was never saved reads as 0.
	/// </summary>
	public override void Initialise(string parentId) {
		_parentId = parentId;
		string key = string.Format("criteria_{0}_{1}", _parentId, Id);
		CurrentCount = PlayerPrefs.GetInt(key);
	}
}
