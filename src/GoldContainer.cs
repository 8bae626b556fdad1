/*
 * Provides a component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class GoldContainer : MonoBehaviour
{
    void Start()
    {

    }
    void Update()
    {

    }
}
