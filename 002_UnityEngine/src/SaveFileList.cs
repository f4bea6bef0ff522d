/*
 * Builds save file entries as children of this object. On enable it creates one entry per known
 * save, ordered newest first; on disable it destroys all such entries. AddSaveFile names a new
 * save after the active scene, adds a numeric suffix when that name is taken, and creates the
 * entry at the end of the frame with its input field selected.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveFileList : MonoBehaviour {
    public bool Saving = true;
    
    public SaveFileScript SaveFilePrefab;

    private void Awake() {
    }

    private void Start() {
    }

    public void AddSaveFile() {
        var sceneName = SceneManager.GetActiveScene().name;
        // If the file exists, we'll add a number to the end.
        if (SaveGameManager.SaveExists(sceneName)) {
            // Tries sceneName_1, sceneName_2 and so on. If sceneName_1000 is also taken, the
            // player is told to delete saves and no save is made.
            int i = 1;
            string newName = $"{sceneName}_{i}";
            while (SaveGameManager.SaveExists(newName)) {
                if (i >= 1000) {
                    GameGlobals.SpawnOkConfirmation("You have too many saves.\nPlease delete some.");
                    return;
                }
                
                i++;
                newName = $"{sceneName}_{i}";
            }

            sceneName = newName;
        }
        
        StartCoroutine(AddSaveFile(sceneName));
    }

    private System.Collections.IEnumerator AddSaveFile(string name) {
        yield return new WaitForEndOfFrame();
        var newSave = CreateSaveFile(name, true);
        // Index 1 places the new entry right after the first child, ahead of the sorted existing
        // entries.
        newSave.transform.SetSiblingIndex(1);
        newSave.SelectInputField();
    }

    private void OnEnable() {
        var saveFileValues = SaveGameManager.Instance.SaveFileList.Values;

        var list = new System.Collections.Generic.List<SaveFileScript>(saveFileValues.Count);
        foreach (var saveFile in saveFileValues) {
            list.Add(CreateSaveFile(saveFile.FileName, false));
        }

        // Sorts by LastDateTime, newest first, because y is compared to x. Sibling indices then
        // start at 1, which leaves index 0 to the child already there.
        list.Sort((x, y) => y.LastDateTime.CompareTo(x.LastDateTime));
        for (int i = 0; i < list.Count; i++) {
            list[i].transform.SetSiblingIndex(i + 1);
        }
    }

    private SaveFileScript CreateSaveFile(string name, bool createNewSave = false) {
        var saveFile = Instantiate(SaveFilePrefab.gameObject, transform).GetComponent<SaveFileScript>();
        saveFile.Saving = Saving;
        saveFile.SetFileName(name, createNewSave);

        return saveFile;
    }

    private void OnDisable() {
        foreach (Transform child in transform) {
            if (child.GetComponent<SaveFileScript>()) {
                child.gameObject.Destroy();
            }
        }
    }
}
