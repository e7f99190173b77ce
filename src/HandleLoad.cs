/*
 * Destroys its own GameObject when RemoveLoadLayer is called.
 */
using UnityEngine;
/**启动加载页面 */
public class HandleLoad : MonoBehaviour
{
    public void RemoveLoadLayer()
    {
        Destroy(gameObject);
    }
}
