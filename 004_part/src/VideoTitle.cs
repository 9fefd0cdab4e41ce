using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VideoTitle : MonoBehaviour
{
    Coroutine moveTitle;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.I) && moveTitle == null)
        {
            moveTitle = StartCoroutine(MoveTitle());
        }
    }

    IEnumerator MoveTitle()
    {
        Vector3 startPos = transform.position;

        float timer = 0f;

        while (timer < 1f)
        {
            transform.position += transform.right * 10f * Time.deltaTime;
            timer += Time.deltaTime / 5f;
            yield return null;
        }

        transform.position = startPos;
        moveTitle = null;
    }
}
