/*
 * Logs every message sent or received through GameApplication, except names listed in
 * IgnoreCommand. Each payload is pretty-printed by JsonHelper and stamped with a
 * minutes:seconds:fraction time. Awake keeps the component across scene loads, so the handlers
 * added in Start stay attached.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestShowNetCommand : MonoBehaviour
{
    public List<string> IgnoreCommand;
    // Start is called before the first frame update
    void Start()
    {
        // Ping and PingBack are added to whatever the inspector list already holds.
        IgnoreCommand.Add("Ping");
        IgnoreCommand.Add("PingBack");
        GameApplication.Instance.OnSendMessage += SendCommand;
        GameApplication.Instance.OnReceiveMessage += ReceiveCommand;
    }

    void SendCommand(object name, object parameter)
    {
        string strName = name.ToString();
        if (!IgnoreCommand.Contains(strName))
        {
            // A null send payload logs an empty body.
            string showPara = parameter == null ? "" : JsonHelper.FormatJson(parameter.ToString());
            Debug.Log(string.Format("Send=====>{0} T:{2}\n{1}", strName, showPara, getTimeNow()));
        }
    }

    void ReceiveCommand(object name, object parameter)
    {
        string strName = name.ToString();
        if (!IgnoreCommand.Contains(strName))
        {
            string showPara = "";
            string logStr = "";
            if (getRecJsonPara(out showPara, parameter))
            {
                logStr = string.Format("Rec<====={0} T:{2}\n{1}", strName, showPara, getTimeNow());
            }
            else
            {
                logStr = string.Format("Rec<====={0} T:{1}",strName, getTimeNow());

            }
            Debug.Log(logStr);
        }
    }

    string getTimeNow()
    {
        // The stamp has no hour field, so times an hour apart look the same, for example
        // 05:42:1234.
        return System.DateTime.Now.ToString("mm:ss:ffff");
    }

    bool getRecJsonPara(out string jsonPara, object rawParaObject)
    {
        jsonPara = null;
        // The payload is the first element of an object array. Anything else logs only the name and
        // time.
        var paraList = rawParaObject as object[];
        if (paraList == null)
            return false;

        // The array must be non-empty and its first element non-null, or this throws.
        jsonPara = JsonHelper.FormatJson(paraList[0].ToString());
        return true;
    }

    void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
