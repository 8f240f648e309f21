using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using Debug = FakeDebug;
#endif

public class XMPPWrapper : MonoBehaviour
{
    public static XMPPWrapper inst;
    public GameObject messageReceiver;
    List<string> messageBuffer;
    private bool isInitialized;
    private bool isMessageDisplaying;
    private XMPPState currentState;

    public enum XMPPState
    {
        Init,
        Login,
        GetAccount,
        Receiving
    }

    public string host;
    public int port;
    private int attempts;

    // Use this for initialization
    void Start()
    {
        host = null;
        inst = this;
        isInitialized = false;
        isMessageDisplaying = false;
        currentState = XMPPState.Init;
        attempts = 0;
    }

    // Update is called once per frame
    void Update()
    {
        switch (currentState)
        {
            case XMPPState.Receiving:
                if (messageReceiver == null || isMessageDisplaying)
                {
                    return;
                }
                if (messageBuffer.Count > 0)
                {
                    messageReceiver.SendMessage("DisplayNotification", messageBuffer[0]);
                    messageBuffer.RemoveAt(0);
                    isMessageDisplaying = true;
                }
                break;
            case XMPPState.GetAccount:
                //get new XMPPAccount
                if (attempts <= 5)
                {
                    DataManager.accessor.GetXMPPAccount((DP_RESULT res) =>
                    {
                        if (res == DP_RESULT.DP_RESULT_SUCCESS)
                        {
                            Relogin();
                        }
                    });
                    attempts++;
                    currentState = XMPPState.Init;
                }
                break;
        }
    }

    public void OnMessageDisplayed()
    {
        isMessageDisplaying = false;
    }

    public void Initialize(string username, string password, GameObject MessageReceiver)
    {
        if (currentState == XMPPState.Init && host != null)
        {

            messageBuffer = new List<string>();

            Login(username, password, host, port);

            currentState = XMPPState.Login;
        }
        messageReceiver = MessageReceiver;
    }


    public void SendMessage(string user)
    {
    }

    void OnMessageReceived(string message)
    {
        currentState = XMPPState.Receiving;
        if (message.Contains("::brodgacha"))
        {
            //parse the string
            int pos = message.LastIndexOf(':') + 1;
            string output = message.Substring(pos);

            string[] messageItems = output.Split(',');

            string playerName = messageItems[0];
            int charaID = System.Int32.Parse(messageItems[1]);
            charaParameter chara = DataManager.chara.get(charaID);
            if (chara != null)
            {
                string strToReplace = Text.Get("Notification_Gacha_Message");
                strToReplace = strToReplace.Replace("<playername>", playerName);
                strToReplace = strToReplace.Replace("<rarity>", new string('★', chara.rarity));
                strToReplace = strToReplace.Replace("<charname>", chara.name);
                strToReplace = strToReplace.Replace("<chartitle>", chara.title);
                messageBuffer.Add(strToReplace);
            }
        }
        else
        {
            messageBuffer.Add(message);
        }
    }

    void OnNotAuthorized()
    {
        currentState = XMPPState.GetAccount;
    }

    void Login(string username, string password, string host, int port)
    {
        AndroidJavaClass jc = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        jc.GetStatic<AndroidJavaObject>("instance").Call("initializeSmack", username, password, host, port);
    }

    void Relogin()
    {
        AndroidJavaClass jc = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        jc.GetStatic<AndroidJavaObject>("instance").Call("reloginSmack");
    }
}
