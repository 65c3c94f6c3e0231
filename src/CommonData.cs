using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

/// <summary>
/// Common data is a data container for the many scenes of Command Runner. Here you can store and retrieve global
/// preferences and settings.
/// </summary>
public static class CommonData {

	private static bool _isInitialised = false;
	private static int _maxLives = 4;
	private static int _lifeRestoreMinutes = 10;
	private static DateTime[] _lifeRestoreDates;
	/// <summary>
	/// The date at which the unlimited play period ends.
	/// </summary>
	private static DateTime _lifeUnlimitedEndDate;
	private static bool _unlimitedTimeUnlock;
	private static bool _unlimitedChargeUnlock;
	/// <summary>
	/// Determines whether gizmo modes are shown from the start. False indicates the gizmos will be locked.
	/// </summary>
	private static bool _gizmosUnlock;
	/// <summary>
	/// Determines whether addons from modes are shown from the start. False indicates the addons will be locked.
	/// </summary>
	private static bool _addonsUnlock;

	/// <summary>
	/// The game is set to start the next game in Meltdown.
	/// </summary>
	public static bool IsMeltdown;

	/// <summary>
	/// Stores game over score
	/// </summary>
	public static int GameoverScore;

	/// <summary>
	/// Gets or sets the transition menu name.
	/// </summary>
	/// <value>The name of the transition menu.</value>
	public static string TransitionMenuName;

	/// <summary>
	/// Sets first-run defaults and loads the stored values.
	/// </summary>
	public static void Initialise() {
        int init = PlayerPrefs.GetInt("init");
        if(init == 0) {
            PlayerPrefs.SetInt("equip_primary", 4);
            PlayerPrefs.SetInt(string.Format("item_{0}", ItemId.equip_scanner), 1);
            PlayerPrefs.SetInt("prefs_audio_mute", 1);
            PlayerPrefs.SetInt("init", 1);
        }

		if(_isInitialised == false) {
			//Get the restoration dates for starting a timed game
			_lifeRestoreDates = new System.DateTime[_maxLives];
			for(int i=0; i<_maxLives; i++) {

                long lifeTempA = (uint)PlayerPrefs.GetInt(string.Format("timer_life_{0}_A", i));
				long lifeTempB = PlayerPrefs.GetInt(string.Format("timer_life_{0}_B", i));
				long lifetemp = lifeTempA + (lifeTempB << 32);
				_lifeRestoreDates[i] = DateTime.FromBinary(lifetemp);
			}

			long unlimitedTempA = (uint)PlayerPrefs.GetInt("timer_unlimited_end_A");
			long unlimitedTempB = PlayerPrefs.GetInt("timer_unlimited_end_B");
			long unlimitedTemp = unlimitedTempA + (unlimitedTempB << 32);
			_unlimitedTimeUnlock = PlayerPrefs.GetInt("timer_unlimited_unlock") == 0 ? false : true;
			_unlimitedChargeUnlock = PlayerPrefs.GetInt("charge_unlimited_unlock") == 0 ? false : true;
			_gizmosUnlock = PlayerPrefs.GetInt("gizmosUnlock") == 0 ? false : true;
			_addonsUnlock = PlayerPrefs.GetInt("addonsUnlock") == 0 ? false : true;

			_lifeUnlimitedEndDate = DateTime.FromBinary(unlimitedTemp);
			_isInitialised = true;

		}
	}

	/// <summary>
	/// Save values to the persistent store. Called after a value was changed.
	/// </summary>
	public static void Save() {
		//Store restoration dates
		for(int i=0; i<_maxLives; i++) {
			long temp = _lifeRestoreDates[i].ToBinary();
			PlayerPrefs.SetInt(string.Format("timer_life_{0}_A", i), (int)temp);
			PlayerPrefs.SetInt(string.Format("timer_life_{0}_B", i), (int)(temp >> 32));
		}

		//Store unlimited end date
		long unlimitedTemp = _lifeUnlimitedEndDate.ToBinary();
		PlayerPrefs.SetInt("timer_unlimited_end_A", (int)unlimitedTemp);
		PlayerPrefs.SetInt("timer_unlimited_end_B", (int)(unlimitedTemp >> 32));
		PlayerPrefs.SetInt("timer_unlimited_unlock", _unlimitedTimeUnlock ? 1 : 0);
		PlayerPrefs.SetInt("charge_unlimited_unlock", _unlimitedChargeUnlock ? 1 : 0);
		PlayerPrefs.SetInt("gizmosUnlock", _gizmosUnlock ? 1 : 0);
		PlayerPrefs.SetInt("addonsUnlock", _addonsUnlock ? 1 : 0);
	}

	/// <summary>
	/// Use a life.
	/// </summary>
	public static void UseLife() {
		if(!_isInitialised) {
			Initialise();
		}
		
		int lives = LivesAvailable();
		
		if(lives > 0) {
			//Use a life
			_lifeRestoreDates[Array.FindIndex(_lifeRestoreDates, date => DateTime.Now > date)] = DateTime.Now.AddMinutes(_lifeRestoreMinutes);
			Save();
		}
	}

	/// <summary>
	/// Sets the amount of time the player can play for unlimited.
	/// </summary>
	/// <param name="minutes">Minutes.</param>
	public static void SetUnlimitedTime(int minutes) { 
		if(!_isInitialised) {
			Initialise();
		}
		
		DateTime end = DateTime.Now.AddMinutes(minutes);
		
		if(end > _lifeUnlimitedEndDate) {
			_lifeUnlimitedEndDate = end;
			//Store new date
			Save();
		}
	}

	/// <summary>
	/// Counts the lives that are currently available.
	/// </summary>
	/// <returns>The number of available lives.</returns>
	public static int LivesAvailable() {
		if(!_isInitialised) {
			Initialise();
		}
		
		int availableLives = 0;
		for(int i=0; i<_lifeRestoreDates.Length; i++) {
			if(DateTime.Now > _lifeRestoreDates[i]) {
				availableLives++;
			}
		}
		
		return availableLives;
	}

	/// <summary>
	/// Get the time until a life becomes available, or zero if gameplay is possible now.
	/// </summary>
	/// <returns>Time to wait.</returns>
	public static TimeSpan TimeUntilGameplay() {
		if(!_isInitialised) {
			Initialise();
		}

		if(_unlimitedTimeUnlock) {
			return TimeSpan.Zero;
		}

		if(DateTime.Now < _lifeUnlimitedEndDate) {
			return TimeSpan.Zero;
		}
		
		if(LivesAvailable() == 0) {
			return _lifeRestoreDates.Min() - DateTime.Now;
		}
		
		return TimeSpan.Zero;
	}

	/// <summary>
	/// Gets a value indicating whether this instance is unlimted; a life is never lost.
	/// </summary>
	/// <value><c>true</c> if this instance is unlimited; otherwise, <c>false</c>.</value>
	public static bool UnlimitedMode { 
		get {
			if(!_isInitialised) {
				Initialise();
			}

			return DateTime.Now < _lifeUnlimitedEndDate || _unlimitedTimeUnlock;
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether the unlimited time unlock has been purchased.
	/// </summary>
	/// <value><c>true</c> if unlimited time has been unlocked through purchase; otherwise, <c>false</c>.</value>
	public static bool UnlimitedTimeUnlock { 
		get {
			return _unlimitedTimeUnlock;
		}
		set {
			_unlimitedTimeUnlock = value;
			Save();
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether the unlimited charge unlock has been purchased.
	/// </summary>
	/// <value><c>true</c> if unlimited charge unlock has been unlocked through purchase; otherwise, <c>false</c>.</value>
	public static bool UnlimitedChargeUnlock { 
		get {
			return _unlimitedChargeUnlock;
		}
		set {
			_unlimitedChargeUnlock = value;
			Save();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the gizmos are unlocked by the user.
	/// </summary>
	/// <value><c>true</c> if unlock gizmos; otherwise, <c>false</c>.</value>
	public static bool UnlockGizmos { 
		get {
			return _gizmosUnlock;
		}
		set {
			_gizmosUnlock = value;
			Save();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the add on bundles are unlocked by the user.
	/// </summary>
	/// <value><c>true</c> if unlock addons; otherwise, <c>false</c>.</value>
	public static bool UnlockAddons { 
		get {
			return _addonsUnlock;
		}
		set {
			_addonsUnlock = value;
			Save();
		}
	}

	/// <summary>
	/// Gets the unlimited time remaining.
	/// </summary>
	/// <value>The unlimited time.</value>
	public static TimeSpan UnlimitedTime {
		get {
			if(!_isInitialised) {
				Initialise();
			}
			
			return _lifeUnlimitedEndDate - DateTime.Now;
		}
	}

}
