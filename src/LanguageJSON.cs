/*
 * Holds every user-facing string for one language as public fields, which the JSON reader fills
 * from a language file by matching field names to keys.
 */
using UnityEngine;

//JSON model for every language dependent variable: strings in every language etc...
public class LanguageJSON {
	//Text
	public string LOADING;
	public string SINGLEPLAYER;
	public string ONLINEMODE;
	public string LEVEL;
	public string ERROR;
	public string THANKS_BOX;
	public string TAP_ANYWHERE;
	public string PLEASE_WAIT;
	public string SIGN_IN_PLEASE;
	public string ONLINE_MODE_SOON;
	public string BLOCK_OVERLAP_WARNING;
	public string SOON;
	public string OPTMENU;
	public string HIGH_QUALITY;
	public string SHADOWS;
	public string SHOW_TUTORIAL;
	public string SHOW_HELP_MSGS;
	public string SIGN_IN;
	public string SIGN_OUT;
	public string SHOW_ACH;
	public string CLOUDSAVE;
	public string CLOSE;
	public string SKIPS_USED;
	public string DO_YOU_EXIT_GAME;
	public string DO_YOU_GO_BACK_MENU;
	public string YES;
	public string NO;
	public string HELLO;
	public string TAP_TO_SIGN_OUT;
	public string[] TUTORIAL_1;
	/// <summary>
	/// MenuSetManager reads this by set index for each menu slot that has set art, so it needs at
	/// least as many entries as that art array.
	/// </summary>
	public string[] SETS_NAMES;
}
