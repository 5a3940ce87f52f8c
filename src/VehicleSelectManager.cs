using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one vehicle at a time on the display stage and keeps ownership in PlayerPrefs keys
/// "vehicleUnlocked" plus the index. vehicleMoney needs an integer string for every entry of
/// vehicles, since int.Parse throws on anything else.
/// </summary>
public class VehicleSelectManager : MonoBehaviour {
	
	public Transform[] vehicles;							//	Transform array each containing the prefab of a vehicle for instantiation
	public Transform vehiclePosition;						//	Position where the model is instantiated, the point of the display stage
	
	public string[] vehicleMoney;							//	Array each containing the money requirement for a vehicle and the first element is the money that a player has
	public string[] vehicleXP;							//	Array each containing the XP requirement for a vehicle
	public string[] vehicleLevel;							//	Array each containing the level requirement for a vehicle

	public Text neededMoneyText;							//	Text displaying the necessary money required for the selected vehicle
	public Text neededXPText;								//	Text displaying the necessary XP required for the selected vehicle
	public Text neededLevelText;							//	Text displaying the necessary level required for the selecetd vehicle
	public Text lockedText;								//	Text displaying that the selected vehicle is locked
	public Text balanceText;								//	Text displaying the balance of the player on screen

	public Image requirementsBar;							//	Bar displaying the requirements
	public Image vehicledLockedImage;							//	Image indicating that the selected vehicle is locked
	
	public Button acceptButton;							//	Button for accepting vehicle
	private int vehicleIndex;								//	Index of the currently displaying vehicle
	private int previousVehicleIndex;							//	Index of the last displayed vehicle
	
	private Transform currentVehicle;						//	Transform reference to the current displayed vehicle
	public static VehicleSelectManager ins;					//	Static instance of the VehicleSelectManager class intialized on start
	private int[] levelUnlocked;							//	Array containing the status of stage availability for the player, each element containing either 1(enabled) or 0(disabled)
	private int[] vehicleUnlocked;							//	Array containing the status of vehicle availability for the player, each element containing either 1(enabled) or 0(disabled)

	private bool locked;									//	Boolean value indicating whether the selected vehicle is locked due to insufficient money
	private int money;										//	Integer variable keeping track of the amount of money the player has
	private int xp;										//	Integer variable keeping track of the amount of xp the player has
	private bool loading;									//	Boolean value indicating whether next stage is loading, while the process is true the button is disabled for input and a loading screen is displayed

	
	public Image loadingImage;

	void Awake(){

		// Set in Awake so other scripts can reach the instance from their own Start.
		ins = this;
	}

	void Start () {
		
		locked = false;												//	Initial locked value is false to prevent false locking
		currentVehicle = null;										//	Setting of currentVehicle to null
		
		money = PlayerPrefs.GetInt("money", 0);			//	Assigning the money amount of the player if he/she has any money otherwise sets it to 0
		xp = PlayerPrefs.GetInt ("xp", 0);						//	Assigning the XP amount of the player if he/she has any xp otherwise sets it to 0
		
		balanceText.text = "" + money;								//	Assigning the money amount to a text object to display to the player
		
		// Fixed size 100, so level keys above 99 are never read.
		levelUnlocked = new int[100];								
		levelUnlocked[0] = 1;										//	First 2 elements of levelUnlocked are set to 1 since they are mandatory to complete the game
		levelUnlocked[1] = 1;										//	First 2 elements of levelUnlocked are set to 1 since they are mandatory to complete the game
		for (int i = 2; i < levelUnlocked.Length; i++) {      		//	Iterating from 3rd element to the end of the array
			levelUnlocked[i] = PlayerPrefs.GetInt("levelUnlocked"+i, 0); //	Assigning of each element to the PlayerPrefs value with the corresponding name of the set
		}
		
		// Fixed size 20, so vehicles may hold at most 20 entries or initVehicle indexes past the
		// end.
		vehicleUnlocked = new int[20];								
		vehicleUnlocked[0] = 1;                   					//	First element of vehicleUnlocked are set to 1 since the student bus is mandatory to complete the game
		// Rewritten on every Start so the stored flag for vehicle 0 is 1 even if nothing was ever
		// bought.
		PlayerPrefs.SetInt("vehicleUnlocked0", 1);					//	For the first time
		PlayerPrefs.Save();                                         //	For the first time
		
		for (int i = 1; i < vehicleUnlocked.Length; i++) {      	//	Iterating from 2nd element to the end of the array
			vehicleUnlocked[i] = PlayerPrefs.GetInt("vehicleUnlocked"+i, 0); //	Assigning of each element to the PlayerPrefs value with the corresponding name of the set
		}

		vehicleIndex = 0;											//	Vehicle index choosen for initialization
		previousVehicleIndex = -1;									//	previous index can not be zero to check for equality later, therefore to avoid false flagging a negative value is assigned
		initVehicle ();												//	Displays the vehicle and sets the necessary components to display
		
		loadingImage.gameObject.SetActive (false);					//	Loading image display is disabled on initialization
		loading = false;											//	Loading boolean is initialized only for the first time, which indicates that loading is not in process
	}



	public void addPurchasedMoney(int amount)
	{
		// Reads the stored balance rather than the field, so coins saved since Start are kept.
		money=PlayerPrefs.GetInt("money", 0);
		money=money+amount;
		PlayerPrefs.SetInt("money",money);
		PlayerPrefs.Save();

		balanceText.text = "" + money;
		
		// This only lifts a lock and leaves the requirements bar visible. An owned vehicle is
		// unaffected, since its lock is already off.
		if(money >= int.Parse(vehicleMoney[vehicleIndex])){
			vehicledLockedImage.gameObject.SetActive(false);	//	Locking is disabled
			locked = false;
			acceptButton.gameObject.SetActive(true);	//	Accept button is enabled for input
		}
	}

	public void inAppWindowShow(bool bshow)
	{
		// Needs InAppWindow.ins to be set in this scene.
		InAppWindow.ins.show (bshow);
	}


	void Update () {

		// Checked every frame while the key is held down.
		if(Input.GetKey(KeyCode.Escape)){							//	Listening for Esc button in order to return to the previos scene
			Application.LoadLevel("MainMenu");						//	Loading MainMenu scene
		}


		// The flag is cleared and saved before showing, so each request opens the window once.
		if(PlayerPrefs.GetInt("openInAppWindow", 0) == 1){ //It will be triggered by LevelSelectManager
			PlayerPrefs.SetInt("openInAppWindow",0);
			PlayerPrefs.Save();
			InAppWindow.ins.show(true);
		}


	}

	/// <summary>
	/// Initialises the vehicle.
	/// </summary>
	private void initVehicle(){
		
		// Every display starts unlocked and is only locked below if unowned and unaffordable, so
		// no state from the previous vehicle carries over.
		lockedText.text = "";
		locked = false;													//	While initializing the locked value is false
		
		vehicledLockedImage.gameObject.SetActive(false);	//	Locking is disabled
		acceptButton.gameObject.SetActive(true);			//	Accept button is enabled for input
		
		currentVehicle = Instantiate(vehicles[vehicleIndex], vehiclePosition.position, vehiclePosition.rotation) as Transform;	//	Instatiating the user choosen vehicle
		
		previousVehicleIndex = vehicleIndex;							//  Setting the last displayed vehicle index
	
		if(vehicleUnlocked[vehicleIndex] == 1){							//	If the user previously purchased the vehicle, no requirement necessary
			requirementsBar.gameObject.SetActive(false);				//	Requirements bar disbaled
	
		}
		else{
			requirementsBar.gameObject.SetActive(true);					//	Requirements bar enabled
			Color textColor = new Color(0, 1, 0);						//	Default text color
			
			neededMoneyText.text = vehicleMoney[vehicleIndex];			//	Required money amount is displayed to the player by given text object
			// An unowned vehicle the player can afford stays acceptable; the purchase happens in
			// loadLevelSelect.
			if(money < int.Parse(vehicleMoney[vehicleIndex])){		//	If the player's money amount is less than money requirement for the vehicle
				vehicledLockedImage.gameObject.SetActive(true);	//	Locking is enabled
				locked = true;										//	Locked is enabled to prevent selection of that vehicle
				acceptButton.gameObject.SetActive(false);			//	Accept button is disabled since locked vehicle can not be accepted
			}
		
		}
	}
	
	/// <summary>
	/// Goes to the next vehicle with Next button click
	/// </summary>
	public void nextVehicle(){

		vehicleIndex++;												//	Incrementing current vehicle index
			
		if(vehicleIndex >= vehicles.Length){                        //	Clamping vehicle index between 0 and the number of vehicles
			vehicleIndex = vehicles.Length-1;						//	Control is done against just in case the button status failed to update somehow
		}
		
		// At either end the clamp makes the index equal the displayed one, so the click does
		// nothing instead of rebuilding the same vehicle.
		if(previousVehicleIndex == vehicleIndex){                   //	The current and last displayed vehicle index values are the same, ignoring the click
			return;                                                 //	For instance if there is only one vehicle in the scene
		}

		Destroy (currentVehicle.gameObject);                        //	Because instantiating a new vehicle  on top of the existing one will perserve both vehicles
		
		// Only the first object found with this tag is removed. The tag must be defined in the
		// project or Unity throws.
		GameObject trailer = GameObject.FindGameObjectWithTag("BusTrailer");
		if(trailer != null){
			Destroy (trailer);
		}
			
		initVehicle ();												//	initialising the new candidate vehicle

	}

	/// <summary>
	/// Goes to the previous vehicle with Previous button click
	/// </summary>
	public void previousVehicle(){
		
		vehicleIndex--;												//	Decrementing current vehicle index
		
		if(vehicleIndex < 0){                                       //	Clamping vehicle index between 0 and the number of vehicles
			vehicleIndex = 0;                                       //	Control is done against just in case the button status failed to update somehow
		}
		
		if(previousVehicleIndex == vehicleIndex){                   //	The current and last displayed vehicle index values are the same, ignoring the click
			return;                                                 //	For instance if there is only one vehicle in the scene
		}
		
		Destroy (currentVehicle.gameObject);                        //	Because instantiating a new vehicle  on top of the existing one will perserve both vehicles

		GameObject trailer = GameObject.FindGameObjectWithTag("BusTrailer");
		if(trailer != null){
			Destroy (trailer);
		}
		
		initVehicle ();											//	initialising the new candidate vehicle

	}
	
	/// <summary>
	/// Load next scene(LevelSelect) if vehicle is unblocked
	/// </summary>
	public void loadLevelSelect(){
		
		if(locked){
			return;												//	if locked  return
		}
		
		// Ignores further clicks once the scene load has started.
		if(loading)
		{
			return;
		}
		
		
		// Accepting an unowned, affordable vehicle is the purchase: ownership and the reduced
		// balance are saved, e.g. a balance of 1500 and a price of 1000 leave 500.
		if(!locked && vehicleUnlocked[vehicleIndex]==0){
			PlayerPrefs.SetInt("vehicleUnlocked"+vehicleIndex, 1);	//	Value is set
			PlayerPrefs.Save();										//	Finalise the value for save
			vehicleUnlocked[vehicleIndex] = 1;						//	Set the vehicle index
			money = money - int.Parse(vehicleMoney[vehicleIndex]);	//	Update the money amount after the approval
			PlayerPrefs.SetInt ("money", money);					//	Updating persistent data
			PlayerPrefs.Save();	
		}
		
			PlayerPrefs.SetInt ("selectedVehicle", vehicleIndex);  //	Saving current vehicleIndex for later use
			PlayerPrefs.Save();	
		
		loadingImage.gameObject.SetActive (true);				//	Enabling the loading image while next stage is loading
		loading = true;                                         //	Loading boolean is set to true indication loading process is running
		Application.LoadLevel ("LevelSelect");					//	Loading LevelSelect scene
	}
}
