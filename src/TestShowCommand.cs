/*
 * Logs messages that GameApplication sends and receives, skipping any whose name is in
 * IgnoreCommand. Start appends a fixed set of names to the list and subscribes both handlers, and
 * OnDestroy unsubscribes them. Outgoing messages are logged with their parameter. Incoming
 * messages are logged with the first element when the parameter is an object array. Each log line
 * carries a high-accuracy timestamp.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestShowCommand : MonoBehaviour
{
    /// <summary>
    /// Names added in Start are appended to any entries set in the Inspector. Contains matches any
    /// copy of a name, so a name listed twice filters the same way as one listed once.
    /// </summary>
    public List<string> IgnoreCommand;

    void Start()
    {
        IgnoreCommand.Add("Ping");
        IgnoreCommand.Add("PingBack");
        IgnoreCommand.Add("MoveTo");
        IgnoreCommand.Add("ShowAwardsKeys");
        IgnoreCommand.Add("ChangeActionStatus");
        IgnoreCommand.Add("ChangeMoveStatus");
        IgnoreCommand.Add("TypeDatas");
        IgnoreCommand.Add("SystemTime");
        IgnoreCommand.Add("ItemTypeGroupDatas");
        IgnoreCommand.Add("EnterGame");
        IgnoreCommand.Add("EquipTypeGroupDatas");
        IgnoreCommand.Add("EnterScene");
        IgnoreCommand.Add("BaseTypeDatas");
        IgnoreCommand.Add("SceneObjectTypeGroupDatas");
        IgnoreCommand.Add("EquipTypeGroupDatas");
        IgnoreCommand.Add("SceneComponentTypeGroupDatas");
        IgnoreCommand.Add("ItemTypeGroupDatas");
        IgnoreCommand.Add("ShopItemTypeGroupDatas");
        IgnoreCommand.Add("RotateTo");
        IgnoreCommand.Add("UpdateCharacter");
        IgnoreCommand.Add("BaseTypeVersionData");

        // Both handlers receive the message name and its parameter as objects.
        GameApplication.Instance.OnSendMessage += SendCommand;
        GameApplication.Instance.OnReceiveMessage += ReceiveCommand;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnDestroy()
    {
        GameApplication.Instance.OnSendMessage -= SendCommand;
        GameApplication.Instance.OnReceiveMessage -= ReceiveCommand;
    }

    public void SendCommand(object name, object parameter)
    {
        // The match is on the exact ToString text of the name, including case.
        if (!IgnoreCommand.Contains(name.ToString()))
        {
            Debug.Log("<------- " + name + ":" + parameter + " T: " + DateTimeExtension.Now.HighAccuracyTimestamp());
        }
    }

    public void ReceiveCommand(object name, object parameter)
    {
        if (!IgnoreCommand.Contains(name.ToString()))
        {
            object[] datas = parameter as object[];
            if (datas != null)
            {
                // Only the first element of an array parameter is printed.
                Debug.Log("---> " + name + ":" + datas[0] + " T: " + DateTimeExtension.Now.HighAccuracyTimestamp());
            }
            else if (parameter != null)
            {
                // A parameter that is neither null nor an array logs only the name, and a null
                // parameter logs nothing.
                Debug.Log("---> " + name + " T: " + DateTimeExtension.Now.HighAccuracyTimestamp());
            }
        }
    }
}
