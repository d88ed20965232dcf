/*
 * Declares an empty class that has no members.
 */
using AOT;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WebGLCopyAndPasteAPI
{
}
