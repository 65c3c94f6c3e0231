/*
 * Scrolls text across a fixed-width Text label like an LED board. Every 0.12 s the buffered stream
 * drops its first character, and the first boardLength characters are shown. SetText replaces the
 * stream, QueueText appends to it, and HasText reports whether any non-space characters are left.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LedBoard : MonoBehaviour
{
    public int boardLength = 22;
    
    private Text _textGo;
    private string _textStream = string.Empty;
    private float _elapsed;

    public int FontSize { get { return _textGo.fontSize; } }

    void Start()
    {
        _textGo = GetComponent<Text>();
        var rectTransform = (RectTransform)transform;
        // Assumes each character is about one font size wide; a 440-wide rect with size-20 text
        // gives 22 characters.
        var availableCharacters = Mathf.CeilToInt(rectTransform.rect.width / _textGo.fontSize);
        boardLength = availableCharacters;
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed > 0.12f)
        {
            if (_textStream.Length > 0)
            {
                _textStream = _textStream.Substring(1);
            }
            if (_textStream.Length < boardLength)
            {
                // The padding keeps the Substring below in range once the message has scrolled
                // off.
                _textStream = _textStream.PadRight(boardLength);
            }
            _textGo.text = _textStream.Substring(0, boardLength);
            _elapsed = 0;
        }
    }

    public void SetText(string text)
    {
        // The leading boardLength spaces make a new message enter from the right edge.
        _textStream = string.Empty.PadLeft(boardLength) + text.ToUpper();
    }


    /// <summary>
    /// Queue another message to append to the end later.
    /// </summary>
    /// <param name="text">Message.</param>
    public void QueueText(string text)
    {
        // Adds a gap of a third of the board between messages; a 22-character board gives 7
        // spaces.
        _textStream += string.Empty.PadLeft(boardLength / 3) + text.ToUpper();
    }

    public bool HasText()
    {
        return _textStream.Trim() != string.Empty ? true : false;
    }
}
