/*
 * Holds the app bar title and raises OnStateChanged after each UpdateTitle so subscribers can
 * refresh their display.
 */
using System;

namespace CaltaZa.Services;
public class LayoutService
{
    public event Action OnStateChanged; // 状态变更事件

    // 修改标题（外部调用）
    public void UpdateTitle(string newTitle)
    {
        AppBarTitle = newTitle;
        OnStateChanged?.Invoke(); // 通知所有订阅组件更新
    }

    // 标题属性（私有set，禁止外部直接修改）
    public string AppBarTitle { get; private set; } = "";


}
