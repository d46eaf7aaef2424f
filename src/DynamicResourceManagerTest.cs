/*
 * Test component that downloads an image ten times through DynamicResourceManager.TryDownload and
 * shows each result in a clone of a template RawImage. The clones are stacked upward under the
 * template's parent. Start raises the debugger level and, when auto is set, starts the run through
 * Right.
 */
using GameModel;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Game.Assets.AssetDeserialize;

public class DynamicResourceManagerTest : MonoBehaviour
{
    public RawImage image;
    public bool auto = true;
    void Start()
    {
        // Only exceptions thrown before the first await inside the download task reach this catch.
        try
        {
            GameUtility.Debugger.debugLevel = 5;
            if (auto)
            {
                Right();
            }
        }
        catch (Exception e)
        {
            Debug.Log("Caught exception! " + e.Message);
        }
    }

    public void Error()
    {
        TestDownloadTexture("https://cn.bingccc.com/az/hprichbg/rb/HubbleSaturn_ZH-CN12020278371_1920x1080.jpg").WrapErrors();
    }

    public void Right()
    {
        TestDownloadTexture("https://cn.bing.com/az/hprichbg/rb/HubbleSaturn_ZH-CN12020278371_1920x1080.jpg").WrapErrors();
    }

    async Task TestDownloadTexture(string url = "https://cn.bing.com/az/hprichbg/rb/HubbleSaturn_ZH-CN12020278371_1920x1080.jpg")
    {
        for (int i = 0; i < 10; i++)
        {
            var res = await DynamicResourceManager.TryDownload(url, ResourceCreater.CreaterTexture2D);
            var image = GameObject.Instantiate(this.image.gameObject).GetComponent<RawImage>();
            image.transform.SetParent(this.image.transform.parent, false);
            image.texture = res;
            image.SetNativeSize();
            // Each clone sits i of its own heights above the template, so with 1080-pixel images
            // the third clone (i = 2) is raised by 2160.
            image.rectTransform.localPosition = new Vector3(this.image.rectTransform.localPosition.x, this.image.rectTransform.localPosition.y + image.rectTransform.sizeDelta.y * i, 0);
        }

    }

    void Update()
    {

    }
}
