/*
 * Drives the update screen through a lazily created singleton. openView instantiates the prefab it
 * is given and caches its labels, slider and confirm dialog; the downloader then pushes in byte
 * counts, percentages and version text. Progress comes by three routes: per-file WWW downloads
 * through SetDownLoading and UpdateDownLoadSize, a resumed starting count through SetInitDownLoad,
 * and a threaded download through UpdatethreadDownload. openView must run before any setter,
 * because each setter dereferences the cached widgets. closeView destroys the view and clears the
 * singleton.
 */
using UnityEngine;
using System;
using com.game.manager;
using Assets.Plugins;

public   class UpdateView  {
	private static UpdateView instance = null;

	public GameObject obj;
	
	public UILabel labelLoading;

    private GameObject _bottomGameObject;

    private UILabel  percentLabel;

    public UILabel sizeLabel;

    private UILabel assetSizeLabel;

    public string VersionStr{get;set;}

    private UISlider slider;

    /// <summary>
    /// Size of the file whose WWW is current; it is added to downloadedBytes only when the next
    /// file starts in SetDownLoading.
    /// </summary>
    private int curBytes = 0;
    //当前已经下载过的字节(之前的文件累加起来的)
    private int downloadedBytes = 0;
    //总的下载进度用组里面的总字节数量控制
    private float totalSize;

    private UILabel _versionInfo;

    /// <summary>
    /// Polled by UpdateDownLoadSize for the progress of the file now downloading.
    /// </summary>
    private WWW curWWW;

	public UILabel LabConfirmTips;
	private UILabel labCopyRight;   
	private UILabel labTips;
	private UITexture _logo1;
	private UITexture _logo2;
	
	private GameObject _confirmObj;
	public UpdateView()
	{
	}

	public string url{
		get{
			return "UI/Update/UpdateView.assetbundle";
		}
	}

   
    /// <summary>
    /// Created on first access and set back to null by closeView, so the next access after closing
    /// yields a new view that needs openView again.
    /// </summary>
    public static UpdateView Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new UpdateView();
			}
			return instance;
		}
	}

    public GameObject button{ get; private set;}

    public void openView(GameObject view){
		// Kept inactive while its widgets are found and set up, then shown after the confirm
		// dialog is hidden.
		obj= UnityEngine.Object.Instantiate(view);
        obj.SetActive(false);

        slider = obj.transform.Find("center/offset/Bottom/loading/slider").gameObject.GetComponent<UISlider>();

		slider.value = 0;
        slider.gameObject.SetActive(false);

        GameObject sizeInfo = obj.transform.Find("center/offset/Bottom/LoadingInfo/loadInfo").gameObject;
        sizeInfo.SetActive(false);

        labelLoading = obj.transform.Find("center/offset/Bottom/LoadingInfo/loadinglabel").gameObject.GetComponent<UILabel>();
		labelLoading.gameObject.SetActive(true);
		labelLoading.text = LanguageManager.GetWord("UpdateView.CheckUpdateInfo");
		
		percentLabel = obj.transform.Find("center/offset/Bottom/LoadingInfo/percent").gameObject.GetComponent<UILabel>();
		percentLabel.gameObject.SetActive(false);
		
		sizeLabel = obj.transform.Find("center/offset/Bottom/LoadingInfo/size").gameObject.GetComponent<UILabel>();
		sizeLabel.gameObject.SetActive(false);
		
		_versionInfo = obj.transform.Find("center/offset/Bottom/LoadingInfo/VersionInfo").gameObject.GetComponent<UILabel>();
		_versionInfo.gameObject.SetActive(false);
		
		assetSizeLabel = obj.transform.Find("center/offset/Bottom/LoadingInfo/asset_size").gameObject.GetComponent<UILabel>();
		assetSizeLabel.gameObject.SetActive(false);
		
		labCopyRight = obj.transform.Find("center/offset/copyright").gameObject.GetComponent<UILabel>();
		labTips = obj.transform.Find("center/offset/tip").gameObject.GetComponent<UILabel>();
		
		_bottomGameObject = obj.transform.Find("center/offset/Bottom").gameObject;
		// SetLayer recurses, so the whole bottom bar and every child move to the TopUI layer.
		SetLayer(_bottomGameObject, LayerMask.NameToLayer("TopUI"));
		_confirmObj = obj.transform.FindChild("Confirm").gameObject;
		LabConfirmTips = obj.transform.FindChild("Confirm/tips").GetComponent<UILabel>();
		LabConfirmTips.text =  LanguageManager.GetWord("UpdateView.NetTip");
		button = obj.transform.FindChild("Confirm/btn_ok").gameObject;
		button.transform.FindChild("label").GetComponent<UILabel>().text = LanguageManager.GetWord("UpdateView.Download");
		SetConfirmVisible(false);
		obj.SetActive(true);
		
		_logo1 = obj.transform.FindChild("center/offset/logo").GetComponent<UITexture>();
		_logo2 = obj.transform.FindChild("center/offset/logo2").GetComponent<UITexture>();
        labTips.text = LanguageManager.GetWord("UpdateView.GameTips");
        PackageContent packageContent = AppStart.GetPackageContent;
        switch (packageContent)
        {
            case PackageContent.FULL:
                NGUITools.SetActive(_logo1, true);
                NGUITools.SetActive(_logo2, false);
                labCopyRight.text = LanguageManager.GetWord("UpdateView.CopyRight");
                break;
            default:
                NGUITools.SetActive(_logo1, false);
                NGUITools.SetActive(_logo2, true);
                labCopyRight.text = LanguageManager.GetWord("UpdateView.CopyRight2");
                break;
        }
		
	}
	
	public void SetConfirmVisible(bool visible)
	{
		_confirmObj.SetActive(visible);
	}
	
	//切换ios平台更新到安卓平台
	private void OnIOSUpdateClick(GameObject go)
	{
		// The target address comes from the localized word table, so it can differ per language.
		string url = LanguageManager.GetWord("UpdateView.iOSUpdateUrl");
		Application.OpenURL(url);
	}
	
	public void SetInfo(string info)
	{
		labelLoading.text = info;
	}

	/// <summary>
	///关闭view
	/// </summary>
	public void closeView(){
		// The guard makes repeated calls harmless; only here is the singleton reset.
		if(obj!=null){
			obj.SetActive(false);
			UnityEngine.Object.Destroy(obj);
			obj = null;
            labelLoading = null;
            slider = null;
            assetSizeLabel = null;
            _versionInfo = null;
            instance = null;
		}
	}

	public void setCurrentVersion(string version){
		// Unlike SetLasetVersion, this leaves the label's visibility unchanged, and openView
		// starts it hidden.
		VersionStr = LanguageManager.GetWord("UpdateView.Version")+ version;
		_versionInfo.text = VersionStr;
	}

	public void SetLasetVersion(string version, bool active){
		VersionStr = LanguageManager.GetWord("UpdateView.Version")+ version;

		_versionInfo.text = VersionStr;
		_versionInfo.gameObject.SetActive(active);  
	}
	//设置当前下载文件的大小
	public void setSize(int bytes){
        // The size given here becomes totalSize, the denominator UpdateDownLoadSize divides by, so
        // it is the total for the whole group; the slider and percent restart at zero while the
        // text shows bytes already credited in downloadedBytes.
        assetSizeLabel.text = LanguageManager.GetWord("UpdateView.DataSize") + getBytesDes(bytes);
		NGUITools.SetActive(assetSizeLabel,true);
        
		slider.value =0;
        slider.gameObject.SetActive(true);
		totalSize = bytes;
		labelLoading.gameObject.SetActive(true);
        labelLoading.text = string.Format("{0}{1}/{2}", LanguageManager.GetWord("UpdateView.DownloadSize"), getBytesDes(downloadedBytes), getBytesDes(bytes));
        sizeLabel.gameObject.SetActive(false);
        sizeLabel.text = LanguageManager.GetWord("UpdateView.DownloadSize") + getBytesDes(downloadedBytes);
        percentLabel.gameObject.SetActive(true);
        percentLabel.text = "0.00%";
	}

    public void UpdateDownLoadSize()
    {
        if (obj != null && curWWW != null)
        {
            int tempNowSize = downloadedBytes;
            // Adds the current file's estimated share to the finished files, e.g. downloadedBytes
            // 3000000, curBytes 1000000 and progress 0.5 give 3500000.
            tempNowSize += (int)(curWWW.progress * curBytes); 
            // If setSize has not run, totalSize is 0 and the float division gives infinity or NaN
            // instead of throwing.
            float percent = tempNowSize / totalSize;
            // Truncates to two decimals as a percentage: 0.123456 becomes 1234 and then 12.34, so
            // the label reads 12.34% and the slider 0.1234.
            percent = (int)(percent * 10000) / 100.0f;
            slider.value = percent / 100;
            sizeLabel.text = LanguageManager.GetWord("UpdateView.DownloadSize") + getBytesDes(tempNowSize);
            labelLoading.text = string.Format("{0}{1}/{2}", LanguageManager.GetWord("UpdateView.DownloadSize"), getBytesDes(tempNowSize), getBytesDes((int)totalSize));
            percentLabel.text = percent + "%";
        }
    }

    /// <summary>
    /// 初始化显示下载进度
    /// </summary>
    /// <param name="downloadedSize">已经下载的字节</param>
    public void SetInitDownLoad(int downloadedSize, int totalDownloadSize)
    {
        // Rounds to a whole percent; Mathf.Round sends .5 to the even neighbour, so 1500 of 4000
        // bytes gives 37.5 and shows 38%, while 36.5 would show 36%.
        float percent = Mathf.Round((float)downloadedSize / totalDownloadSize * 100);
        percentLabel.text = percent + "%";
        slider.value = percent / 100;
        sizeLabel.text = LanguageManager.GetWord("UpdateView.DownloadSize") + getBytesDes(downloadedSize);
        labelLoading.text = string.Format("{0}{1}/{2}", LanguageManager.GetWord("UpdateView.DownloadSize"), getBytesDes(downloadedSize), getBytesDes(totalDownloadSize)); 
    }

    public void UpdatethreadDownload(ThreadDownloadPoint threadDownload)
    {
        // Without a known total, the byte and percent display is skipped so nothing divides by
        // zero.
        if (threadDownload.totalSize > 0)
        {
            float percent = Mathf.Round((float)threadDownload.downloadSize / threadDownload.totalSize * 100);
            percentLabel.text = percent + "%";
            slider.value = percent / 100;
            sizeLabel.text = LanguageManager.GetWord("UpdateView.DownloadSize") + getBytesDes((int)threadDownload.downloadSize);
            labelLoading.text = string.Format("{0}{1}/{2}", LanguageManager.GetWord("UpdateView.DownloadSize"), getBytesDes((int)threadDownload.downloadSize), getBytesDes((int)threadDownload.totalSize));
        }
        // Checked after the byte text is written, so a status message replaces the count in
        // labelLoading.
        if (threadDownload.UpdateInfo != null)
        {
            labelLoading.text = threadDownload.UpdateInfo;
        }
    }

	public void SetNewApkVersion()
	{
		labelLoading.text = LanguageManager.GetWord("UpdateView.NewApkVersion");
	}

    public void SetDownLoading(WWW www, int bytes)
    {
        // The previous file's full size is credited as done before switching; on the first call
        // curBytes is 0. Calls with 200 and then 300 leave downloadedBytes at 200 and curBytes at
        // 300.
        downloadedBytes += curBytes;
        curWWW = www;
        curBytes = bytes;
        // Refreshes at once so the display reflects the new file before the next poll.
        UpdateDownLoadSize();
    }
    /// <summary>
    /// 获得文件大小字符串描述(返回bytes/kb/MB,精确到小数点2位)
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private string getBytesDes(int bytes){
            // Below 1 KB it prints whole bytes; below 1 MB it prints whole kilobytes by integer
            // division (1536 gives 1KB); otherwise it prints megabytes truncated to two decimals,
            // so 1600000 gives 1.52MB, not 1.53MB.
            if (bytes < 1024)
            {
                return bytes + "B";
            }
            if (bytes / 1024 < 1024)
            {
                return bytes / 1024 + "KB";
            }
            float num = (float)bytes / 1024.0f / 1024.0f;
            return ((int)(num * 100) / 100.0f) + "MB";
    }

    /// <summary>
    /// Depth-first recursion sets the layer on the object and each descendant, one stack frame per
    /// level of nesting.
    /// </summary>
    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;

        for (int i = 0, imax = t.childCount; i < imax; ++i)
        {
            Transform child = t.GetChild(i);
            SetLayer(child.gameObject, layer);
        }
    }
}
