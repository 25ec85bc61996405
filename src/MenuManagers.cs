using UnityEngine;

//Abstract class to store all needed variables for menu navigation, and to define abstract methods
public abstract class MenuManagers : MonoBehaviour {
	/// <summary>
	/// Gets or sets the pages.
	/// It's used in the level manager as a constant, 
	/// while in the set manager it is used to generate the menu items array
	/// </summary>
	/// <value>The pages.</value>
	public abstract int pages { get; set; }

	/// <summary>
	/// Gets or sets the current page as a current item
	/// </summary>
	/// <value>The current page.</value>
	public abstract int currentPage { get; set; }

	/// <summary>
	/// Gets or sets the width of one menu page in world units
	/// </summary>
	/// <value>The page width.</value>
	public abstract float _100 { get; set; }

	/// <summary>
	/// Gets or sets the origin transform.
	/// </summary>
	/// <value>The origin transform.</value>
	public abstract Vector3 originTransform { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is moving.
	/// </summary>
	/// <value><c>true</c> if this instance is moving; otherwise, <c>false</c>.</value>
	public abstract bool isMoving { get; set; }

	/// <summary>
	/// Gets or sets the destination x position
	/// </summary>
	/// <value>The destination x.</value>
	public abstract float destX { get; set; }

	/// <summary>
	/// Gets or sets the input dummy, which simulates moving of a camera
	/// </summary>
	/// <value>The input dummy.</value>
	public abstract Transform inputDummy { get; set; }

	/// <summary>
	/// Pages change notfify.
	/// Callback method after pages were switched
	/// </summary>
	public abstract void PageChangeNotify();
	/// <summary>
	/// Action for the back arrow, such as returning to the previous screen.
	/// </summary>
	public abstract void BackArrowAction();
}
