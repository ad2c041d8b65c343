/*
 * A generic dropdown picker that supports single or multiple selection and filters its list with a
 * search box. On each parameter update it caches display text per item, rebuilding only when the
 * Items reference changes, then copies SelectedValues into a hash set. It then recomputes the
 * filtered list and the summary text, which both read that cache, so they run after it. Search
 * input only refilters, while toggle, select-all and clear-all update the set, reassign
 * SelectedValues, refresh the summary and raise the change callbacks. The menu reference opens the
 * menu and closes it after a single pick.
 */
using Blazored.LocalStorage;

using CaltaZa.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaZa.Components.CustomComponents
{
    public partial class MudMultiSelectPlus<T> : ComponentBase
    {
        // ==========================================================
        // 参数定义
        // ==========================================================
        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string SearchText { get; set; } = "Search...";
        [Parameter] public Variant VariantType { get; set; } = Variant.Outlined;
        [Parameter] public IEnumerable<T> Items { get; set; } = Enumerable.Empty<T>();
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public IEnumerable<T> SelectedValues { get; set; } = Enumerable.Empty<T>();
        [Parameter] public EventCallback<IEnumerable<T>> SelectedValuesChanged { get; set; }
        [Parameter] public Func<T, string> ToStringFunc { get; set; }
        [Parameter] public bool MultiSelect { get; set; } = false;
        [Parameter] public bool Required { get; set; } = false;
        [Parameter] public bool Disabled { get; set; } = false;
        [Parameter] public bool Dense { get; set; } = true;
        [Parameter] public string RequiredError { get; set; } = "field is required";

        private float _itemHeight => Dense ? 36f : 48f;

        // ==========================================================
        // 内部缓存
        // ==========================================================
        private string _searchString = "";
        private List<T> _filteredItemsCache = new();
        private HashSet<T> _selectedSet = new();
        /// <summary>
        /// Keys are the items themselves, so lookups rely on T's equality, and null items are never
        /// stored here.
        /// </summary>
        private Dictionary<T, string> _displayTextCache = new();
        private string _selectedTextCache = "";
        private MudMenu _menu;
        private IEnumerable<T> _lastItems;

        protected override void OnParametersSet()
        {
            // 引用比对：如果 Items 引用一致，则不重复构建 DisplayText
            if (!ReferenceEquals(_lastItems, Items))
            {
                _lastItems = Items;
                // Because this is a reference check, items added to the same collection in place
                // are not cached here; GetDisplayTextCached fills them in lazily instead.
                RebuildDisplayTextCache();
            }

            // 同步选中集合
            _selectedSet = SelectedValues != null ? new HashSet<T>(SelectedValues) : new HashSet<T>();

            // 刷新过滤后的项
            RefreshFilteredItems();

            // 刷新选中文本显示
            RefreshSelectedTextCache();
        }

        private void RebuildDisplayTextCache()
        {
            _displayTextCache.Clear();
            if (Items == null) return;

            foreach (var item in Items)
            {
                // Duplicate items keep the first computed text, and nulls are skipped because a
                // Dictionary rejects null keys.
                if (item != null && !_displayTextCache.ContainsKey(item))
                {
                    // Falls back to ToString when ToStringFunc is unset or returns null, and to an
                    // empty string after that.
                    _displayTextCache[item] = ToStringFunc?.Invoke(item) ?? item.ToString() ?? "";
                }
            }
        }

        private void RefreshFilteredItems()
        {
            if (Items == null)
            {
                _filteredItemsCache = new List<T>();
                return;
            }

            // A whitespace-only search counts as no filter, so every item is shown.
            if (string.IsNullOrWhiteSpace(_searchString))
            {
                // A List passed as Items is reused without copying, so the cache shares that list
                // with the caller.
                _filteredItemsCache = Items as List<T> ?? Items.ToList();
                return;
            }

            // 使用 OrdinalIgnoreCase 进行搜索
            _filteredItemsCache = Items
                .Where(x => GetDisplayTextCached(x).Contains(_searchString, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// 仅在必要时刷新底部选中文本缓存，避免每一帧调用 ToStringFunc
        /// </summary>
        private void RefreshSelectedTextCache()
        {
            if (MultiSelect)
            {
                if (_selectedSet.Count == 0)
                {
                    _selectedTextCache = "";
                    return;
                }

                var selectedNames = _selectedSet.Select(GetDisplayTextCached).ToList();
                // With selections A, B and C this gives "A, B... (3)"; two or fewer are joined in
                // full. The order follows the hash set's enumeration, not the order of Items.
                _selectedTextCache = selectedNames.Count > 2
                    ? $"{selectedNames[0]}, {selectedNames[1]}... ({selectedNames.Count})"
                    : string.Join(", ", selectedNames);
            }
            else
            {
                // Single-select mode takes its summary from Value rather than from the selected
                // set.
                _selectedTextCache = Value != null ? GetDisplayTextCached(Value) : "";
            }
        }

        // ==========================================================
        // 数据交互
        // ==========================================================
        private async Task OpenMenu()
        {
            if (_menu != null)
            {
                // A blank MouseEventArgs is passed because the menu is opened from code, not from
                // a real click.
                await _menu.OpenMenuAsync(new MouseEventArgs(), false);
            }
        }

        private void OnSearchInput(ChangeEventArgs e)
        {
            // A null event value becomes an empty string, which resets the list to all items.
            _searchString = e.Value?.ToString() ?? "";
            RefreshFilteredItems();
            // 此处无需 InvokeAsync(StateHasChanged)，Blazor 会在同一同步上下文中自动刷新
        }

        private void ClearSearch()
        {
            _searchString = "";
            RefreshFilteredItems();
        }

        private async Task ToggleSelection(T item)
        {
            if (MultiSelect)
            {
                if (_selectedSet.Contains(item))
                    _selectedSet.Remove(item);
                else
                    _selectedSet.Add(item);

                var newSelection = _selectedSet.ToList();
                // The local assignment lets the component show the change before the parent
                // renders; the next parameter set from the parent replaces it.
                SelectedValues = newSelection;

                // 触发选中状态变化时刷新底部文本缓存
                RefreshSelectedTextCache();

                // The callback gets a new list copied from the set, not the set itself.
                await SelectedValuesChanged.InvokeAsync(newSelection);
            }
            else
            {
                // 单选模式：直接建新的 List
                var newSelection = new List<T> { item };

                // 1. 更新选中值
                SelectedValues = newSelection;

                // 2. 触发双向绑定回调
                await SelectedValuesChanged.InvokeAsync(newSelection);

                // 3. 更新单项绑定值并刷新底部文本缓存
                Value = item;
                // Value is set first because the single-select summary reads Value.
                RefreshSelectedTextCache();
                await ValueChanged.InvokeAsync(Value);

                // 4. 关闭菜单
                if (_menu != null)
                {
                    // In single-select mode the menu closes once an item is picked.
                    await _menu.CloseMenuAsync();
                }
            }
        }

        private async Task SelectAll()
        {
            // Has no effect in single-select mode or when there are no Items.
            if (!MultiSelect || Items == null) return;

            // Duplicate items in Items collapse to one entry in the selection.
            _selectedSet = new HashSet<T>(Items);
            var selectedList = _selectedSet.ToList();
            SelectedValues = selectedList;

            RefreshSelectedTextCache();
            await SelectedValuesChanged.InvokeAsync(selectedList);
        }

        private async Task ClearAll()
        {
            if (!MultiSelect) return;

            _selectedSet.Clear();
            SelectedValues = Enumerable.Empty<T>();

            RefreshSelectedTextCache();
            // The parent receives an empty sequence.
            await SelectedValuesChanged.InvokeAsync(SelectedValues);
        }

        private string GetDisplayTextCached(T item)
        {
            if (item == null) return "";
            if (_displayTextCache.TryGetValue(item, out var text)) return text;

            // 兜底缓存新出现的对象
            var computed = ToStringFunc?.Invoke(item) ?? item.ToString() ?? "";
            // Items that were not in Items during the last rebuild, such as selections outside the
            // current list, are cached on first use.
            _displayTextCache[item] = computed;
            return computed;
        }
    }
}
