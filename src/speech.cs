/*
 * Holds the lines Human draws at random for its speech bubbles.
 */
using UnityEngine;

public class speech : MonoBehaviour
{
    public string[] text;
}
