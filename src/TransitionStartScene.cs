/*
 * Plays a transition animation and loads a scene in the background. LoadScene activates the
 * animator, sets its IsLoading, HasLoaded and IsPlaying flags and plays "Main". Without
 * postLoaded, it also starts a coroutine that waits for one full animation pass, sets IsLoading,
 * loads the scene asynchronously and holds back activation for at least 3 seconds before letting
 * it complete.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class TransitionStartScene : MonoBehaviour
{
    public Animator animator;

    public TransitionStartScene()
    {

    }

    void Start()
    {
    }

    void Update()
    {

    }

    /// <summary>
    /// Initiates a load.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="postLoaded">If true then the transition will continue after calling this.  Otherwise, the name param must be valid and will perform the sceneload routine after the transition finishes.</param>
    public void LoadScene(string name, bool postLoaded = false)
    {
        if (!postLoaded) //perform load after delay
        {
            animator.gameObject.SetActive(true);
            animator.SetBool("IsLoading", false);
            animator.SetBool("HasLoaded", false);
            animator.SetBool("IsPlaying", true);
            animator.Play("Main");

            // Started by name with the string form, so it can also be stopped by name.
            StartCoroutine("LoadSceneCoroutine", name);
        }
        else //only perform the transition after calling
        {
            animator.gameObject.SetActive(true);
            animator.SetBool("IsLoading", false);
            animator.SetBool("HasLoaded", true);
            animator.SetBool("IsPlaying", true);
            animator.Play("Main");
        }
    }

    private IEnumerator LoadSceneCoroutine(string sceneName)
    {
        // Polled every 0.1 s until the current layer-0 state completes one full pass, when
        // normalizedTime reaches 1.
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        animator.SetBool("IsLoading", true);
        yield return null;
        AsyncOperation stageScene = SceneManager.LoadSceneAsync(sceneName);
        // With activation off, the load pauses at a progress of 0.9 until activation is allowed.
        stageScene.allowSceneActivation = false;

        // Gives the loading animation at least 3 seconds, even when the scene loads faster.
        var delay = 3f;
        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }
        
        while (!stageScene.isDone)
        {
            // Progress holds at exactly 0.9 while activation is held back, so this test fires once
            // loading has finished.
            if (stageScene.progress == 0.9f)
            {
                stageScene.allowSceneActivation = true;
            }
            yield return null;
        }
    }
    public bool IsAnimating
    {
        get
        {
            // For a looping state normalizedTime keeps growing, so this turns false after the
            // first full loop and stays false.
            return animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
        }
    }
}
