/*
 * Holds the key label and the editable value field of one table row.
 */
using TMPro;
using UnityEngine;

public class KeyValueTableRow : MonoBehaviour {
    public TextMeshProUGUI key;
    public TMP_InputField value;
}
