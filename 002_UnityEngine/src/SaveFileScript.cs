using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A save file entry in the save and load menus.
/// </summary>
[DefaultUnityInspector]
public class SaveFileScript : MonoBehaviour
{
	#region Public Properties
	/// <summary>
	/// Gets the name of the save file.
	/// </summary>
	/// <value>The name of the save file.</value>
	public string SaveFileName => TitleText.text;

	/// <summary>
	/// Gets the last date time.
	/// </summary>
	/// <value>The last date time.</value>
	public DateTime LastDateTime { get; private set; }
	#endregion Public Properties

	#region Public Methods
	/// <summary>
	/// Sets the name of the file.
	/// </summary>
	/// <param name="name">The name of the file.</param>
	/// <param name="createFile">return true to broadcast a create save file command.</param>
	public void SetFileName( string name, bool createFile = false )
	{
		// LastTitle is set first so a later revert or rename compares against the name this entry
		// was given, not the previous one.
		LastTitle=name;
		TitleText.text = name;

		// Creating a file saves without waiting for end of frame; the save callback then refreshes
		// date and thumbnail.
		if ( createFile ) {
			SaveFile( false );
		}
		else {
			UpdateDateTimeAndThumbnail();
		}
	}

	/// <summary>
	/// Update the date, time, and thumbnail of the file.
	/// </summary>
	public void UpdateDateTimeAndThumbnail()
	{
		// The last refresh's sprite and texture are freed before they are replaced.
		if ( Thumbnail.sprite ) {
			Destroy( Thumbnail.sprite.texture );
			Destroy( Thumbnail.sprite );
		}
		// A missing save turns the entry back into a placeholder, so the title text no longer
		// names a file after this.
		if ( SaveGameManager.TryGetSaveGame( SaveFileName , out SaveableFile<SaveGameManager.SaveFileInfo> saveFile ) ) {
			// The date shown is the file's last write time on disk, not a value stored inside the
			// save.
			LastDateTime = File.GetLastWriteTime( saveFile.FullPath );
			DateText.text = LastDateTime.ToString();
			// The save data is loaded here only to read its thumbnail and version flags.
			saveFile.Load( false );
			if ( !string.IsNullOrEmpty( saveFile.SaveData.Base64Thumbnail ) ) {
				// The texture size is only a starting size; LoadImage resizes it to the decoded
				// image, so the sprite rect uses the texture's own width and height.
				Texture2D tempTexture = new Texture2D( saveFile.SaveData.TextureDimensions.x , saveFile.SaveData.TextureDimensions.y );
				tempTexture.LoadImage( Convert.FromBase64String( saveFile.SaveData.Base64Thumbnail ) );
				Thumbnail.sprite = Sprite.Create( tempTexture , new Rect( 0f , 0f , tempTexture.width , tempTexture.height ) , new Vector2( 0.5f , 0.5f ) );
				// Colour and version type are only refreshed when a thumbnail exists; a save
				// without one keeps whatever VersionSupportedType it had before.
				UpdateColor( saveFile );
			}
			else {
				Thumbnail.sprite = null;
			}
		}
		else {
			TitleText.text = "Empty Save";
			Thumbnail.sprite=null;
			DateText.text = "--/--/-- --:--:-- --";
		}
	}

	/// <summary>
	/// Prepares to update the filename.
	/// </summary>
	public void PrepareFilenameUpdate()
	{
		LastTitle = SaveFileName;
	}

	/// <summary>
	/// Updates the filename.
	/// </summary>
	public void UpdateFilename()
	{
		// An unchanged name does nothing, so ending an edit without typing never triggers a rename
		// or a prompt.
		if ( LastTitle == SaveFileName ) {
			return;
		}

		// If the filename is empty do not save.
		if ( string.IsNullOrEmpty( SaveFileName.Trim() ) ) {
			GameGlobals.SpawnOkConfirmation( $"Please enter a valid file name." );
			// Dispatch invalid name item for ui items that need to update the font color.
			EventSystem.DispatchEvent( gameObject, "InvalidName" );
			// The revert is dispatched over the next two frames rather than now, so the input
			// field's own end-of-edit handling does not overwrite the restored title.
			gameObject.DispatchEventNextTwoFrames( "RevertFilename" );
		}

		else if ( SaveGameManager.SaveExists( TitleText.text ) )
		{
			GameGlobals.SpawnOkConfirmation( $"A save named {TitleText.text} already exists." );
			EventSystem.DispatchEvent( gameObject, "NameExists" );
			gameObject.DispatchEventNextTwoFrames( "RevertFilename" );
		}
		else {
			// Renaming needs both names, which is why PrepareFilenameUpdate must record LastTitle
			// before editing starts.
			SaveGameManager.RenameSaveGame( LastTitle , SaveFileName );
		}
	}

	/// <summary>
	/// Selects the input field.
	/// </summary>
	public void SelectInputField() {
		TitleText.enabled = true;
		TitleText.Select();
	}

	/// <summary>
	/// Saves the file.
	/// </summary>
	public void SaveFile()
	{
		StartCoroutine( SaveGameWithThumbnailRoutine() );
	}

	/// <summary>
	/// Saves the save file.
	/// </summary>
	private void SaveFile( bool wait )
	{
		StartCoroutine( SaveGameWithThumbnailRoutine( wait ) );
	}

	/// <summary>
	/// Deletes the file.
	/// </summary>
	public void DeleteFile()
	{
		// After deletion the entry stays but shows the empty placeholder, because the lookup in
		// UpdateDateTimeAndThumbnail now fails.
		SaveGameManager.DeleteSaveGame( TitleText.text );
		UpdateDateTimeAndThumbnail();
	}

	/// <summary>
	/// Deletes the file and destroy.
	/// </summary>
	public void DeleteFileAndDestroy()
	{
		SaveGameManager.DeleteSaveGame( TitleText.text );
		ExtensionMethods.Destroy( gameObject );
	}
	#endregion Public Methods

	#region Unity Methods

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	private void Awake()
	{
		// Falls back to the first input field among the children when none is assigned in the
		// inspector.
		if ( !TitleText ) {
			TitleText = GetComponentInChildren<TMP_InputField>();
		}
		EventSystem.Connect( gameObject , "Selected" , OnSelected );
		EventSystem.Connect( gameObject , "RevertFilename" , OnRevertFilename );
	}

	/// <summary>
	/// Ons the load button.
	/// </summary>
	private void OnLoadButton()
	{
		void LoadGame()
		{
			SaveGameManager.LoadGame( TitleText.text );
		}

		// Loading from an in-game room always asks first; unsupported versions, or any unknown
		// type, only get an OK prompt and never load.
		switch ( VersionSupportedType ) {
			case VersionType.Supported:
				GameGlobals.SpawnYesNoConfirmation( $"Are you sure?\nAny unsaved progress will be lost." , LoadGame );
				break;
			case VersionType.Outdated:
				GameGlobals.SpawnYesNoConfirmation( $"This save file is outdated and loading it may cause bugs.\nWould you like to load it anyways?" , LoadGame );
				break;
			case VersionType.Unsupported:
			default:
				GameGlobals.SpawnOkConfirmation( $"This save file is depricated, and cannot be loaded.\nI'm sorry. :(" );
				break;
		}
	}

	/// <summary>
	/// Ons the revert filename.
	/// </summary>
	/// <param name="obj">The object.</param>
	private void OnRevertFilename( EventData obj )
	{
		TitleText.text = LastTitle;
	}
	#endregion Unity Methods

	#region Private Serialized Fields

	/// <summary>
	/// Whether the file used to save or load a save
	/// </summary>
	public bool Saving = true;

	/// <summary>
	/// The title text
	/// </summary>
	[SerializeField]
	private TMP_InputField TitleText;

	/// <summary>
	/// The thumbnail image
	/// </summary>
	public Image Thumbnail;

	/// <summary>
	/// The date text
	/// </summary>
	[SerializeField]
	private TMP_Text DateText;

	/// <summary>
	/// The autosave color
	/// </summary>
	public Color AutosaveColor = new Color( 0f , 185f / 255f , 100f / 255f );

	/// <summary>
	/// The old version color
	/// </summary>
	public Color OldVersionColor = new Color( 255f , 255f , 0f );

	/// <summary>
	/// The unsupported version color
	/// </summary>
	public Color UnsupportedVersionColor = new Color( 255f , 0f , 0f );
	#endregion Private Serialized Fields

	#region Private Fields

	/// <summary>
	/// The last title
	/// </summary>
	private string LastTitle = "Empty Save";
	#endregion Private Fields

	#region UnityMethods
	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	private void Start()
	{ }

	/// <summary>
	/// This function is called when the object becomes enabled and active.
	/// </summary>
	private void OnEnable()
	{
	}

	/// <summary>
	/// Called when an interactive UI element is selected.
	/// </summary>
	/// <param name="obj"></param>
	private void OnSelected( EventData obj )
	{
		// In the main menu a load skips confirmation, since there is no unsaved progress to lose.
		if ( Saving ) {
			SaveFile();
		}
		else {
			if ( RoomManager.CurrentRoomName == nameof( RoomManager.MenuRooms.MainMenu ) ) {
				SaveGameManager.LoadGame( TitleText.text );
			}
			else {
				OnLoadButton();
			}
		}
	}
	#endregion UnityMethods



	/// <summary>
	/// Updates the title color and version type from the save's version.
	/// </summary>
	/// <param name="file">The file.</param>
	private void UpdateColor( SaveableFile<SaveGameManager.SaveFileInfo> file)
	{
		// Make the text yellow indicating the save is out-dated
		if ( !file.SaveData.IsLatestVersion ) {
			// Supported yet, an outdate save, therefore make the color yellow
			if ( file.SaveData.IsSupportedVersion ) {
				TitleText.textComponent.color = OldVersionColor;
				VersionSupportedType = VersionType.Outdated;
			}
			else {
				TitleText.textComponent.color = UnsupportedVersionColor;
				VersionSupportedType = VersionType.Unsupported;
			}
		}
		// Otherwise, if the file is an autosave
		// make the color pastel green
		else if ( file.SaveData.IsAutosave ) {
			TitleText.textComponent.color = AutosaveColor;
			VersionSupportedType = VersionType.Supported;
		}
		// Otherwise, set the color to black.
		else {
			TitleText.textComponent.color = Color.black;
			VersionSupportedType = VersionType.Supported;
		}
	}

	/// <summary>
	/// Saves the game with thumbnail routine.
	/// </summary>
	/// <returns>The game with thumbnail routine.</returns>
	private IEnumerator SaveGameWithThumbnailRoutine( bool wait = true )
	{
		// Without a main camera no thumbnail can be generated, so the save is skipped entirely.
		if ( !Camera.main ) {
			yield break;
		}
		if ( wait ) {
			// Waiting for end of frame lets the frame finish rendering before the thumbnail is
			// captured.
			yield return new WaitForEndOfFrame();
		}

		Texture2D thumbnail = SaveGameManager.GenerateThumbnail();
		SaveGameManager.SaveGame( SaveFileName , thumbnail, false, ( saved ) =>
		{
			if ( saved ) {
				UpdateDateTimeAndThumbnail();
				// On success the entry moves to sibling index 1, which puts the newest save second
				// in its parent.
				transform.SetSiblingIndex( 1 );
			}
		} );
	}

	/// <summary>
	/// Ons the destroy.
	/// </summary>
	private void OnDestroy()
	{
		// Sprites and textures made with Sprite.Create and new Texture2D are not freed with the
		// GameObject, so both are destroyed here.
		if (Thumbnail && Thumbnail.sprite)
		{
			Destroy( Thumbnail.sprite.texture );
			Destroy( Thumbnail.sprite );
		}
	}
	private VersionType VersionSupportedType = VersionType.Supported;
	private enum VersionType { Supported, Outdated, Unsupported }
}
