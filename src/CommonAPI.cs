/*
 * Generic reply with a result text and a result code; the code defaults to "0".
 */
using UnityEngine;

//====================================================================================================
public class CommonAPI
{
    [SerializeField]
    public string result = string.Empty;
    [SerializeField]
    public string result_code = "0";
}
