/*
 * Destroys the GameObject carrying this component when the method is called.
 */
using UnityEngine;

public class RemoveScrollItem : MonoBehaviour
{
    public void RemoveScrollItemInList()
    {
        Destroy(this.gameObject);
    }
}
