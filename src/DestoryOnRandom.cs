/*
 * Destroys its GameObject on Awake with the given percentage chance; Random.Range(1, 101) yields 1
 * to 100, so 98 removes it 98% of the time.
 */
using UnityEngine;


public class DestoryOnRandom : MonoBehaviour
{
    public int percentage = 98;

    private void Awake()
    {
        if (Random.Range(1, 101) <= percentage)
        {
            Destroy(this.gameObject);
        }
    }
}
