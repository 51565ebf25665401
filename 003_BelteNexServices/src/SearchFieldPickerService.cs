/*
 * Fills the pick lists and the criteria tree of a CriteriaViewModel from server replies.
 * GetStoresListByCriteriaID loads the full value list of the selected criterion, as a dynamic POST
 * or a static GET. GetMorePickList requests one page of autocomplete matches. Both replies go to
 * one shared HandleResponse, and the isAutoComplete flag picks whether results replace the
 * autocomplete list or are appended to SearchPickList. RetrieveCriteriaTree loads all criteria,
 * groups the selectable ones under their parents, removes the default criteria and saves the
 * result.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using BelteNex.Helpers;
using BelteNex.Services.APIServices;
using BelteNex.Services.Models;
using BelteNex.ViewModels;
using Newtonsoft.Json;
using BelteNex.Services.Data;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public class SearchFieldPickerService : ISearchFieldPickerService
    {
        private const string PATH_SEPARATOR = "/";

        /// <summary>
        /// Unlike the constructor, this setter also points activePickList at the view model's
        /// SearchPickList.
        /// </summary>
        public CriteriaViewModel Model { set { viewModel = value; activePickList = viewModel.SearchPickList; } }
        public SearchFieldsViewModel model { set => searchFieldsModel = value; }

        CriteriaViewModel viewModel = null;
        SearchFieldsViewModel searchFieldsModel = null;

        string _criteriaID;
        string _dataAreaId;
        readonly IApiRequests apiService;
        /// <summary>
        /// Decides how preparePickListFromResponse merges a reply: true replaces the autocomplete
        /// list, false appends to SearchPickList.
        /// </summary>
        bool isAutoComplete = false;
        /// <summary>
        /// One input object is reused and overwritten by each autocomplete request.
        /// </summary>
        readonly AutoCompleteInput autoCompleteInput = new AutoCompleteInput();
        ObservableCollection<SearchFieldPicklist> activePickList = null;

        public SearchFieldPickerService(CriteriaViewModel model, IApiRequests apiRequests = null)
        {
            this.apiService = apiRequests == null ? ApiRequests.Instance : apiRequests;
            this.viewModel = model;
        }

        /// <summary>
        /// The criterion id and data area come from the view model's selected criterion and
        /// DataAreaId. The choice between the dynamic and static list comes from
        /// viewModel.IsDynamicPicklist. For critId "12" and area "3", the static path requests
        /// "/tdapi/PickLists/PickList/12/3".
        /// </summary>
        public void GetStoresListByCriteriaID(string criteriaID, string dataAreaID, bool isDynamicPickList)
        {
            try
            {
                // Set here and cleared by HandleResponse once the reply arrives.
                viewModel.PickIsBusy = true;
                this.isAutoComplete = false;

                _criteriaID = viewModel.PickListCriteriaItem.Data.critId;
                _dataAreaId = viewModel.DataAreaId;

                if (viewModel.IsDynamicPicklist)
                {
                    apiService.ExecutePost(viewModel.DynamicPicklist, (request) =>
                    {
                        request.Resource = "/tdapi/PickLists/V1/PickList/";
                    }, response => { this.isAutoComplete = false; HandleResponse(response); });
                }
                else
                {
                    //API Call
                    var uri = "/tdapi/PickLists/PickList/" + _criteriaID + "/" + _dataAreaId;

                    apiService.ExecuteGet((request) =>
                    {
                        request.Resource = uri;
                    }, response => { this.isAutoComplete = false; HandleResponse(response); });
                }//end of else
            }
            catch (Exception ex)
            {
                // Catches only failures raised while starting the request. Reply handling has its
                // own catch.
                viewModel.StatusMessage = ex.Message;
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }//end of method


        /// <summary>
        /// start and limit select the page of matches, and searchstr is the text typed so far.
        /// </summary>
        public void GetMorePickList(string criteriaID, string searchstr, int start, int limit, string dataAreaID)
        {
            try
            {
                // This flag decides how the shared HandleResponse merges the result; each request's
                // callback sets it again for its own reply, so overlapping requests keep their lists.
                this.isAutoComplete = true;
                activePickList = viewModel.SearchPickListAutoComplete;


                _criteriaID = criteriaID;
                _dataAreaId = dataAreaID;

                autoCompleteInput.criterionId = this._criteriaID;
                // A data area id that is not numeric throws here, so the request is never sent and
                // the error is only logged.
                autoCompleteInput.dataAreaId = Convert.ToInt32(this._dataAreaId);
                autoCompleteInput.searchStr = searchstr;
                autoCompleteInput.limit = limit;
                autoCompleteInput.start = start;


                apiService.ExecutePost(autoCompleteInput, (request) =>
                {
                    request.Resource = "/tdapi/PickLists/V1/AutoCompleteResults/";
                }, response => { this.isAutoComplete = true; HandleResponse(response); });
            }
            catch (Exception ex)
            {
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }

        /// <summary>
        /// On 200 with an empty body it reports no values without parsing. On 404 it also sets
        /// NoDataLoadMore to stop further paging. On 200 with a body it parses the list and merges
        /// it. Other codes leave an empty status message. Busy flags are cleared whenever a reply,
        /// even a null one, is handled without an exception.
        /// </summary>
        void HandleResponse(object response)
        {
            try
            {
                if (response != null)
                {
                    string statusMessage = string.Empty;
                    RestResponse restResponse = (RestResponse)response;
                    if (restResponse.StatusCode == System.Net.HttpStatusCode.OK && (restResponse.Content == ""))
                    {
                        statusMessage = "Dynamic picklist don't have values";
                    }
                    else if (restResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        statusMessage = "No values";
                        viewModel.NoDataLoadMore = true;
                    }
                    else if (restResponse.StatusCode == System.Net.HttpStatusCode.OK && restResponse.Content != "")
                    {
                        statusMessage = "Success!";
                        List<SearchFieldPicklist> dataResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchFieldPicklist>>(restResponse.Content);
                        preparePickListFromResponse(dataResponse);
                    }

                    viewModel.StatusMessage = statusMessage;
                    viewModel.IsBusy = false;
                    viewModel.PickIsBusy = false;
                }
                else
                {
                    viewModel.IsBusy = false;
                    viewModel.PickIsBusy = false;
                    viewModel.StatusMessage = "No list values!";
                }
            }
            catch (Exception ex)
            {
                viewModel.StatusMessage = ex.Message;
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }

        private void preparePickListFromResponse(List<SearchFieldPicklist> dataResponse)
        {
            try
            {
                // PickMoreDone stays false until the autocomplete list is fully rebuilt.
                viewModel.PickMoreDone = false;
                if (this.isAutoComplete)
                {
                    // Records how many items this page returned, so the view can compare it with
                    // the requested limit.
                    viewModel.LastMorePickListCount = dataResponse.Count;
                    // The list is replaced, not extended, so it holds only the latest reply,
                    // copied as id, value and selection.
                    viewModel.AutoCompletePickList = new ObservableCollection<SearchFieldPicklist>();
                    foreach (var item in dataResponse)
                    {
                        viewModel.AutoCompletePickList.Add(new SearchFieldPicklist()
                        {
                            picklistId = item.picklistId,
                            picklistValue = item.picklistValue,
                            Selected = item.Selected
                        });
                    }
                    viewModel.ThresholdValue = viewModel.AutoCompletePickList.Count;
                    viewModel.PickMoreDone = true;
                }
                else
                {

                    // The first blank or whitespace value is held back and appended last; any
                    // later blank values stay in their place. Items are appended to what
                    // SearchPickList already holds. For example, "", "A", " ", "B" becomes A, " ",
                    // B, "".
                    SearchFieldPicklist nullValuePicklist = null;
                    foreach (var item in dataResponse)
                    {
                        if ((string.IsNullOrEmpty(item.picklistValue) || string.IsNullOrWhiteSpace(item.picklistValue)) && nullValuePicklist == null)
                        {
                            nullValuePicklist = item;
                        }
                        else
                            viewModel.SearchPickList.Add(item);
                    }
                    if (nullValuePicklist != null)
                    {
                        viewModel.SearchPickList.Add(nullValuePicklist);
                    }
                }

                viewModel.PickIsBusy = false;
                viewModel.IsBusy = false;

                if (viewModel.ToastmsgFlg)
                {
                    viewModel.ToastmsgFlg = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }

        /// <summary>
        /// Turns the flat criteria list into grouped, selectable items, drops the default criteria,
        /// saves the list in settings, and then sets both the raw and the grouped lists on the view
        /// model.
        /// </summary>
        void HandleCriteriaTreeResponse(object response)
        {
            try
            {
                RestResponse restResponse = (RestResponse)response;
                ObservableCollection<CriteriaTree> criteriaTreeData = JsonConvert.DeserializeObject<ObservableCollection<CriteriaTree>>(restResponse.Content);

                // Self-join: each child C is paired with its parent G only when G is not
                // selectable, sorted by the child's sort value. A parent with critId 1 named
                // "store data" and a child whose parentCritId is 1 gives groupID 1 and groupTitle
                // "Store Data".
                var list = new ObservableCollection<SelectableItemWrapper<CriteriaTree>>
                    ((from G in criteriaTreeData
                      join C in criteriaTreeData on G.critId equals C.parentCritId
                      where !G.isSelectable
                      orderby C.sort
                      select new
                      {
                          G,
                          C
                      })
                      .Select(c => new SelectableItemWrapper<CriteriaTree>
                      {
                          Data = new CriteriaTree
                          {
                              groupID = c.C.parentCritId,
                              groupTitle = UppercaseWords(c.G.critName),
                              critName = c.C.critName,
                              critType = c.C.critType,
                              critId = c.C.critId,
                              parentCritId = c.C.parentCritId,
                              isDropDown = c.C.isDropDown,
                              isAjax = c.C.isAjax,
                              isSelectable = c.C.isSelectable,
                              sort = c.C.sort,
                              Value = "",
                              oplist = CriteriaViewModel.GetOperatorList(c.C.isDropDown, c.C.critType),
                              Operators = CriteriaViewModel.GetOperatorList(c.C.isDropDown, c.C.critType)[0]
                          }
                      })
                ); ;

                var defaultCriteria = CentralDataManager.Instance.ShopsData.DefaultCriteria;
                // For each default criterion, the first item with the same critId is removed, so
                // those criteria are not offered again.
                foreach (var item in defaultCriteria)
                {
                    var itemToRemove = list.FirstOrDefault(x => x.Data.critId == item.critId);
                    if (itemToRemove != null)
                        list.Remove(itemToRemove);
                }

                CentralDataManager.Instance.SettingsData.SaveCriteria(list.ToList());

                viewModel.CriteriaTreeList = criteriaTreeData;
                viewModel.Criterias = list;
                viewModel.IsBusy = false;
            }
            catch (Exception ex)
            {
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }

        /// <summary>
        /// Unlike the version in ResultListService, this does not lowercase or trim, so "STORE
        /// data" becomes "STORE Data". A null name throws, and the caller's catch logs it.
        /// </summary>
        private static string UppercaseWords(string value)
        {
            char[] array = value.ToCharArray();
            // Handle the first letter in the string.
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            // Scan through the letters, checking for spaces.
            // ... Uppercase the lowercase letters following spaces.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        public void RetrieveCriteriaTree()
        {
            try
            {
                apiService.ExecuteGet((request) =>
                {
                    // The tree is requested for the data area held in MySettings.DataAreaInfo.
                    request.Resource = "/tdapi/Search/CriteriaTree/" + MySettings.DataAreaInfo;
                }, (param) =>
                {
                    HandleCriteriaTreeResponse(param);
                });


            }
            catch (Exception ex)
            {
                BelteNex.Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.EXCEPTION);
            }
        }
    }
}
