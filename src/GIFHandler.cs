/*
 * Cycles the Image on this object through loadingImageList as a looping animation, showing one
 * sprite every 0.08 seconds while playLoadingImage runs as a coroutine.
 */
using System.Timers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GIFHandler : MonoBehaviour
{
    public List<Sprite> loadingImageList;

    private int curIndex = 0;  
    private float nextImageTime = 0.08f;
    private void Start() {
        this.curIndex = 0;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public IEnumerator playLoadingImage() {
        while ( true ) {
            // Wraps before indexing, so a list of three shows 0, 1, 2, 0 and so on until the
            // coroutine is stopped.
            if (this.curIndex >= this.loadingImageList.Count) {
                this.curIndex = 0;
            }

            this.gameObject.GetComponent<Image>().sprite = this.loadingImageList[this.curIndex];
            yield return new WaitForSeconds(this.nextImageTime);
            this.curIndex++;
        }
    }
}
