/*
 * Keeps registered WPF windows from covering content on screen by moving them on a background
 * thread. About once a second the worker runs queued list changes and collects the visible UI
 * Automation elements of other top-level windows in z-order. It adds the managed windows and the
 * registered static windows as obstacles, then searches from each window's start point in eight
 * directions for a free spot inside its target monitor's work area, and moves the window there.
 * Adds after the first, and all removals, are queued as actions that run on the worker thread. The
 * first add applies at once and starts the thread, which exits once the managed list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Interop.UIAutomationClient;
using NLog;
using WindowTop.Helpers;
using WindowTop.UI.Features.AutoMove;

namespace WindowTop.Logic
{
    /// <summary>
    /// All state is static, so there is one manager per process; the public entry points are the
    /// add and delete methods for managed and static windows, plus StopElementsManager.
    /// </summary>
    public class AutoMovableWinsManager
	{
		#region VARIABLES/CONSTRUCTORS/PROPERTIES

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Each positioning pass holds this lock for its whole obstacle collection and move step,
		/// so other code that takes it waits for a pass to finish or delays the next one.
		/// </summary>
		public static object LockObject { get; private set; } = new object();

		/// <summary>
		/// Managed windows; after the first add, entries are added and removed only by actions in
		/// threadTaskActions, which the worker runs at the start of a pass.
		/// </summary>
		static readonly List<WpfWindowScreenElement> wpfScreenElements = new List<WpfWindowScreenElement>();

		/// <summary>
		/// Pending list changes; callers append under this list's lock, and the worker runs them in
		/// order and clears the list while holding the same lock.
		/// </summary>
		private static readonly List<Action> threadTaskActions = new List<Action>();

		/// <summary>
		/// Created lazily, once, by InitIUIAutomationIfNeeded before the worker thread first
		/// starts.
		/// </summary>
		static CUIAutomation uia;

		/// <summary>
		/// Built on a true condition, so it walks the raw view and reaches every element, not only
		/// control or content elements.
		/// </summary>
		static IUIAutomationTreeWalker domTreeWalker;

		/// <summary>
		/// Null after StopElementsManager; replaced each time StartOrResumeElementsManager runs.
		/// </summary>
		private static Thread threadToProcessItemsPositions;

		/// <summary>
		/// Set true when the worker is started and false by StopElementsManager.
		/// </summary>
		public static bool IsRunning { get; private set; }

		#endregion VARIABLES/CONSTRUCTORS/PROPERTIES

		#region UI AUTOMATION ELEMENTS

		/// <summary>
		/// Depth-first walk under element that collects on-screen elements whose control type is in
		/// the list below, or groups that have a name. A collected element's children are not
		/// visited; any other on-screen element is searched recursively, and off-screen elements
		/// are skipped with their whole subtree. A null element gives an empty list.
		/// </summary>
		private static IEnumerable<IUIAutomationElement> GetVisibleAutomationElements(
			IUIAutomationElement element)
		{
			List<IUIAutomationElement> visibleElements = new List<IUIAutomationElement>();

			if (element == null) return visibleElements;

			try
			{
				// A COM failure here means the children can't be read, so nothing under this
				// element is returned.
				element = domTreeWalker.GetFirstChildElement(element);
			}
			catch (COMException e)
			{
				log.Error($"Failed to get the first child element from domTreeWalker, from the current " +
				          $"element. Exception: {e.Message}");
				return visibleElements;
			}

			while (element != null)
			{
				// CurrentIsOffscreen is a COM BOOL, so 0 means the element is on screen.
				if (element.CurrentIsOffscreen == 0)
				{
					bool hasFound = false;
					switch (element.CurrentControlType)
					{
						case UIA_ControlTypeIds.UIA_GroupControlTypeId:
							// An unnamed group is not collected; it falls through to recursion so
							// its named children can still be found.
							if (element.CurrentName != string.Empty) hasFound = true;
							break;

						case UIA_ControlTypeIds.UIA_ButtonControlTypeId:
						case UIA_ControlTypeIds.UIA_CheckBoxControlTypeId:
						case UIA_ControlTypeIds.UIA_ComboBoxControlTypeId:
						case UIA_ControlTypeIds.UIA_EditControlTypeId:
						case UIA_ControlTypeIds.UIA_HyperlinkControlTypeId:
						case UIA_ControlTypeIds.UIA_ImageControlTypeId:
						case UIA_ControlTypeIds.UIA_ListItemControlTypeId:
						case UIA_ControlTypeIds.UIA_TabItemControlTypeId:
						case UIA_ControlTypeIds.UIA_TextControlTypeId:
						case UIA_ControlTypeIds.UIA_TreeControlTypeId:
						case UIA_ControlTypeIds.UIA_TreeItemControlTypeId:
						case UIA_ControlTypeIds.UIA_SplitButtonControlTypeId:
						case UIA_ControlTypeIds.UIA_TitleBarControlTypeId:
							hasFound = true;
							break;
					}

					if (hasFound)
					{
						visibleElements.Add(element);
					}
					else
					{
						// Recursion is unbounded in depth and follows the UI tree of the window.
						visibleElements.AddRange(GetVisibleAutomationElements(element));
					}
				}

				try
				{
					element = domTreeWalker.GetNextSiblingElement(element);
				}
				catch (COMException e)
				{
					// Breaking keeps the siblings already collected rather than discarding the
					// whole level.
					log.Warn($"Failed to get the next element from domTreeWalker, Exception: {e.Message}. Breaking the loop");
					break;
				}
			}

			return visibleElements;
		}

		/// <summary>
		/// Wraps a UI Automation element with the bounding rectangle captured when it was created;
		/// NativeReloadRect reads it again from the element.
		/// </summary>
		private class IUIAutomationScreenElement : IScreenElement
		{
			public int X { get; set; }

			public int Y { get; set; }

			public int XSize { get; set; }

			public int YSize { get; set; }

			private IUIAutomationElement Element { get; set; }

			public IUIAutomationScreenElement(IUIAutomationElement nativeElement, int x, int y, int xSize,
				int ySize)
			{
				X = x;
				Y = y;
				XSize = xSize;
				YSize = ySize;
				Element = nativeElement;
			}

			public void NativeReloadRect()
			{
				X = Element.CurrentBoundingRectangle.left;
				Y = Element.CurrentBoundingRectangle.top;
				// Size comes from the corner difference: left 100 and right 350 give XSize 250.
				XSize = Element.CurrentBoundingRectangle.right - X;
				YSize = Element.CurrentBoundingRectangle.bottom - Y;
			}
		}

		/// <summary>
		/// Returns the rectangles of visible elements in every window on the current virtual
		/// desktop that is not minimized and not fully covered. If another thread shrinks or
		/// reorders WindowManager.Windows during the walk, aborted is set and the elements gathered
		/// so far are returned.
		/// </summary>
		private static IEnumerable<IUIAutomationScreenElement> GetRequestedUiaScreenElements(
			out bool aborted)
		{
			aborted = false;
			lock (WindowManager.Windows)
			{
				// The hidden-element check below compares each window only with windows at lower
				// indices, so it depends on this z-order sort.
				WindowManager.SortWindowItemsByZOrder();
			}

			List<IUIAutomationScreenElement> requestedScreenElements =
				new List<IUIAutomationScreenElement>();

			// Foreach as element in application windows 
			for (int elementWindowIdx = 0;
				elementWindowIdx < WindowManager.Windows.Count;
				elementWindowIdx++)
			{
				WindowItem rootElementWindow;
				// The list lock is held only for short steps, so other threads may change the list
				// between them; the index is therefore checked again each time.
				lock (WindowManager.Windows)
				{
					if (elementWindowIdx > WindowManager.Windows.Count - 1)
					{
						log.Warn("Windows list resized changed while iterating from another thread");
						aborted = true;
						return requestedScreenElements;
					}

					rootElementWindow = WindowManager.Windows[elementWindowIdx];
				}

				IUIAutomationElement rootElement;
				// "If the window is on the current virtual desktop, not minimized and is not completely covered by other windows"
				if (rootElementWindow.IsOnCurrentVirtualDesktop &&
				    !rootElementWindow.IsMinimized() &&
				    !rootElementWindow.IsWindowFullyCoveredByOtherWindows(elementWindowIdx))
				{
					try
					{
						// A COM failure for one window skips that window only; the walk goes on
						// with the next index.
						rootElement = uia.ElementFromHandle(rootElementWindow.Hwnd);
					}
					catch (COMException e)
					{
						log.Error($"Failed to get the element from domTreeWalker, from the current " +
							$"root window. Exception: {e.Message}. Skipping window {rootElementWindow.GetTitle()}");
						continue;
					}
					
					// Foreach as Children elements in rootElement
					foreach (IUIAutomationElement foundWindowElement in GetVisibleAutomationElements(rootElement))
					{
						int left, xSize, top, ySize;

						try
						{
							// The same unnamed-group filter as in GetVisibleAutomationElements,
							// applied again while the element's properties are being read.
							if (foundWindowElement.CurrentControlType == UIA_ControlTypeIds.UIA_GroupControlTypeId &&
							    foundWindowElement.CurrentName == string.Empty)
							{
								continue;
							}

							left = foundWindowElement.CurrentBoundingRectangle.left;
							xSize = foundWindowElement.CurrentBoundingRectangle.right - left;
							top = foundWindowElement.CurrentBoundingRectangle.top;
							ySize = foundWindowElement.CurrentBoundingRectangle.bottom - top;
						}
						catch (Exception e)
						{
							log.Warn("Error - failed to get size of element/current element name property. " +
							         $"Exception: {e.Message}");
							continue;
						}

						// An element with zero width or height can't overlap anything in a useful
						// way, so it is dropped.
						if (xSize == 0 || ySize == 0)
						{
							continue;
						}

						// Check the element is not over of other window elements
						bool isElementPositionOccupiedByOtherRootElementWindow = false;
						lock (WindowManager.Windows)
						{
							// Comparing the handle catches a reorder that leaves the count
							// unchanged, which the count check alone would miss.
							if (elementWindowIdx > WindowManager.Windows.Count - 1 ||
							    rootElementWindow.Hwnd != WindowManager.Windows[elementWindowIdx].Hwnd)
							{
								log.Warn("Windows list changed/resizing while iterating from another thread");
								aborted = true;
								return requestedScreenElements;
							}

							// Only full containment hides an element. Against a window at X 0 with
							// XSize 800, an element at left 100 with xSize 200 ends at 300, so it
							// is inside horizontally; the Y range must hold too. Partial overlap
							// leaves the element in the list.
							for (int previousElementIndex = elementWindowIdx - 1;
								previousElementIndex >= 0;
								previousElementIndex--)
							{
								if (WindowManager.Windows[previousElementIndex].IsMinimized()) continue;
								// An element is treated as hidden when it lies wholly inside an
								// earlier non-minimized window.
								if (left >= WindowManager.Windows[previousElementIndex].X &&
								    left + xSize <= WindowManager.Windows[previousElementIndex].X + WindowManager.Windows[previousElementIndex].XSize &&
								    top >= WindowManager.Windows[previousElementIndex].Y &&
								    top + ySize <= WindowManager.Windows[previousElementIndex].Y + WindowManager.Windows[previousElementIndex].YSize)
								{
									isElementPositionOccupiedByOtherRootElementWindow = true;
									break;
								}
							}
						}

						if (!isElementPositionOccupiedByOtherRootElementWindow)
						{
							// All checking was fine, so the element is valid
							requestedScreenElements.Add(
								new IUIAutomationScreenElement(foundWindowElement, left, top, xSize, ySize));
						}
					}
				}
			}

			return requestedScreenElements;
		}

		#endregion UI AUTOMATION ELEMENTS


		#region PUBLIC METHODS

		/// <summary>
		/// Matches by reference against the IAutoMoveableWindow passed to AddAutoMoveableWindow;
		/// returns null when it is not registered.
		/// </summary>
		private static WpfWindowScreenElement FindWindowScreenElement(IAutoMoveableWindow moveableWindow)
		{
			return wpfScreenElements.FirstOrDefault(wpfScreenElement => wpfScreenElement.Element == moveableWindow);
		}

		/// <summary>
		/// Registering a window twice returns the first element and ignores the new start point and
		/// keepStartXY. The new element reads its current window rectangle in its constructor. With
		/// no managed windows yet, it is added and moved on the calling thread and the worker is
		/// started. Otherwise the add is queued and applies on the next pass, about a second later,
		/// though the element is returned at once.
		/// </summary>
		public static WpfWindowScreenElement AddAutoMoveableWindow(IAutoMoveableWindow windowElement,
			IntPtr nativeHwnd, int xStart, int yStart, bool keepStartXY)
		{
			WpfWindowScreenElement existingElement = FindWindowScreenElement(windowElement);
			if (existingElement != null)
			{
				return existingElement;
			}

			WpfWindowScreenElement wpfWindowElement = new WpfWindowScreenElement(windowElement, nativeHwnd,
				xStart, yStart, keepStartXY);

			Action updateThreadElementsAction = () =>
			{
				wpfScreenElements.Add(wpfWindowElement);
				// X and Y still hold the rectangle read in the constructor, so this move targets
				// the window's current position.
				wpfWindowElement.NativeMoveToDefinedPosition();
			};

			if (wpfScreenElements.Count == 0)
			{
				updateThreadElementsAction();
				// Starting the worker after the add matters: its loop runs only while
				// wpfScreenElements is not empty.
				StartOrResumeElementsManager();
			}
			else
			{
				lock (threadTaskActions)
				{
					threadTaskActions.Add(updateThreadElementsAction);
				}
			}

			return wpfWindowElement;
		}

		/// <summary>
		/// Later calls return at once, so uia and domTreeWalker are created only once per process.
		/// </summary>
		private static void InitIUIAutomationIfNeeded()
		{
			// Do not init a CUIAutomation instance multiple times
			if (uia != null)
			{
				return;
			}

			uia = new CUIAutomation();
			domTreeWalker = uia.CreateTreeWalker(uia.CreateTrueCondition());
		}

		private static void StartOrResumeElementsManager()
		{
			// UI Automation must exist before the worker runs, because each pass calls uia and
			// domTreeWalker.
			InitIUIAutomationIfNeeded();

			if (threadToProcessItemsPositions != null && threadToProcessItemsPositions.IsAlive)
			{
				// A live worker is aborted and replaced, so only one thread runs the positioning
				// loop.
				threadToProcessItemsPositions.Abort();
			}

			threadToProcessItemsPositions = new Thread(UpdateDomElementPositionsThread);
			threadToProcessItemsPositions.Start();
			IsRunning = true;
		}

		/// <summary>
		/// Aborts a live worker, logs any exception the abort raises, then resets the thread field
		/// and IsRunning even if no thread was running. The managed and static window lists are
		/// left as they are.
		/// </summary>
		public static void StopElementsManager()
		{
			if (threadToProcessItemsPositions != null && threadToProcessItemsPositions.IsAlive)
			{
				try
				{
					threadToProcessItemsPositions?.Abort();
				}
				catch (Exception e)
				{
					log.Warn(e);
				}
			}

			OnElementManagerStopped();
		}

		private static void OnElementManagerStopped()
		{
			threadToProcessItemsPositions = null;
		    IsRunning = false;
        }


        #endregion PUBLIC METHODS

        #region FUNCTION METHODS

        /// <summary>
        /// Searches from (xPosStart, yPosStart) in eight directions for a spot where the window
        /// overlaps no obstacle and stays inside its target work area. The direction order depends
        /// on PreferredLocation. The result is reported through foundPosition, xPos and yPos. The
        /// method returns true only from the zero-distance exit, so callers read foundPosition.
        /// Recursion retries from other managed windows' positions and is capped at 100 levels.
        /// </summary>
        private static bool FindElementAvailablePosition(WpfWindowScreenElement wpfWindowElement, 
            IList<WpfWindowScreenElement> otherWindowElements,
            int xPosStart, int yPosStart, IReadOnlyCollection<IScreenElement> screenElements,
            out bool foundPosition, out int xPos, out int yPos, int recursiveCount)
        {
            foundPosition = false;
            xPos = xPosStart;
            yPos = yPosStart;

            // Past the depth limit the search gives up with foundPosition false, which ends that
            // branch of the retries.
            if (recursiveCount >= 100)
            {
                return false;
            }

            // With no obstacles foundPosition stays false, so the worker leaves the window where
            // it is.
            if (screenElements.Count == 0)
            {
                // No other elements to worry about
                return false;
            }

            // The window's current size is read first, because every candidate rectangle below is
            // built from XSize and YSize.
            wpfWindowElement.NativeReloadRect();

            int upDir;
            int rightDir;
            int rightDownDir;
            int downRightDir;
            int downDir;
            int downLeftDir;
            int leftDownDir;
            int leftDir;
            // Lower numbers are tried first. Left and Right preferences try their own side, then
            // the diagonals, then the other side, then down and up. Any other preference tries
            // right, left, down, up, and then the diagonals.
            if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
            {
                leftDir = 1;
                downLeftDir = 2;
                leftDownDir = 3;
                rightDir = 4;
                downRightDir = 5;
                rightDownDir = 6;
                downDir = 7;
                upDir = 8;
            }
            else if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Right)
            {
                rightDir = 1;
                downRightDir = 2;
                rightDownDir = 3;
                leftDir = 4;
                downLeftDir = 5;
                leftDownDir = 6;
                downDir = 7;
                upDir = 8;
            }
            else
            {
                rightDir = 1;
                leftDir = 2;
                downDir = 3;
                upDir = 4;
                downRightDir = 5;
                rightDownDir = 6;
                downLeftDir = 7;
                leftDownDir = 8;
            }

            // Despite the name, this holds the distance of the best spot so far, and only the Left
            // preference sets it.
            int closestXPos = -1;
            for (int currentDir = 1; currentDir <= 8; currentDir++)
            {
                bool outOfBounds = false;
                int currentDist = 0;
                bool isClosest = true;
                int currentXPos = xPos;
                int currentYPos = yPos;

                // Each collision moves the candidate past that obstacle in the current direction,
                // and the full obstacle list is then checked again. The loop ends on a pass with
                // no collision, or when the candidate leaves the work area. Once foundPosition is
                // true this loop no longer runs, so the first direction that reaches a free spot
                // fixes xPos and yPos.
                while (!foundPosition && !outOfBounds)
                {
                    // Check if new position fits a screen element exactly
                    bool collided = false;
                    foreach (IScreenElement scrElem in screenElements)
                    {
                        // If this is our window, skip it
                        if (scrElem == wpfWindowElement)
                        {
                            continue;
                        }
                        
                        if (scrElem is HwndScreenElement
                            && wpfWindowElement.Hwnd == (scrElem as HwndScreenElement)?.Hwnd)
                        {
                            continue;
                        }

                        // The window ignores managed windows of lower Priority; those must move
                        // around it instead.
                        if (scrElem is WpfWindowScreenElement
                            && wpfWindowElement.Element.Priority > (scrElem as WpfWindowScreenElement).Element.Priority)
                        {
                            continue;
                        }

                        // If the locations match or overlap, it's a collision
                        if (currentXPos <= scrElem.X + scrElem.XSize &&
                            currentXPos + wpfWindowElement.XSize >= scrElem.X &&
                            currentYPos <= scrElem.Y + scrElem.YSize &&
                            currentYPos + wpfWindowElement.YSize >= scrElem.Y)
                        {
                            // Determine distance between them, sqrt(x1^2 + y1^2)
                            int dist = 0;
                            if (currentDir == leftDir)
                            {
                                // With the obstacle at X 500 and the window 150 wide, the
                                // candidate is 349; its right edge at 499 then stays clear of 500.
                                currentXPos = scrElem.X - wpfWindowElement.XSize -
                                              1; // Minus one because otherwise windows can't dock

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    dist = xPos - currentXPos;
                                }
                            }
                            else if (currentDir == downLeftDir)
                            {
                                currentXPos = scrElem.X - wpfWindowElement.XSize - 1;
                                currentYPos = scrElem.Y - wpfWindowElement.YSize - 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    int x1 = xPos - currentXPos;
                                    int y1 = yPos - currentYPos;
                                    dist = (int)Math.Sqrt(x1 * x1 + y1 * y1);
                                }
                            }
                            else if (currentDir == leftDownDir)
                            {
                                currentXPos = scrElem.X - wpfWindowElement.XSize - 1;
                                currentYPos = scrElem.Y - wpfWindowElement.YSize - 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    int x1 = xPos - currentXPos;
                                    int y1 = yPos - currentYPos;
                                    dist = (int)Math.Sqrt(x1 * x1 + y1 * y1);
                                }
                            }
                            else if (currentDir == rightDir)
                            {
                                // With the obstacle at X 100 and XSize 200, the candidate is 301,
                                // just past its right edge at 300.
                                currentXPos = scrElem.X + scrElem.XSize + 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    dist = currentXPos - xPos;
                                }
                            }
                            else if (currentDir == rightDownDir)
                            {
                                currentXPos = scrElem.X + scrElem.XSize + 1;
                                // This check looks only at the right edge, before the Y value for
                                // this direction is computed; the full bounds checks follow below.
                                if (currentXPos + wpfWindowElement.XSize >= wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Right)
                                {
                                    // Snapping on the edge of the screen so we don't have width left to rightDownDir, just rightDir
                                    outOfBounds = true;
                                }

                                currentYPos = scrElem.Y - wpfWindowElement.YSize - 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    int x1 = currentXPos - xPos;
                                    int y1 = yPos - currentYPos;
                                    dist = (int)Math.Sqrt(x1 * x1 + y1 * y1);
                                }
                            }
                            else if (currentDir == downRightDir)
                            {
                                currentXPos = scrElem.X + scrElem.XSize + 1;
                                currentYPos = scrElem.Y + scrElem.YSize + 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    int x1 = currentXPos - xPos;
                                    int y1 = currentYPos - yPos;
                                    dist = (int)Math.Sqrt(x1 * x1 + y1 * y1);
                                }
                            }
                            else if (currentDir == upDir)
                            {
                                currentYPos = scrElem.Y - wpfWindowElement.YSize - 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    dist = yPos - currentYPos;
                                }
                            }
                            else if (currentDir == downDir)
                            {
                                currentYPos = scrElem.Y + scrElem.YSize + 1;

                                if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                                {
                                    dist = currentYPos - yPos;
                                }
                            }
                            // The edge tests differ: touching the right, left or top edge of the
                            // work area counts as out of bounds, but the bottom edge may be
                            // reached exactly.
                            if (currentXPos + wpfWindowElement.XSize >= wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Right)
                            {
                                outOfBounds = true;
                            }

                            if (currentXPos <= wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Left)
                            {
                                outOfBounds = true;
                            }

                            if (currentYPos + wpfWindowElement.YSize > wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Bottom)
                            {
                                outOfBounds = true;
                            }

                            if (currentYPos <= wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Top)
                            {
                                outOfBounds = true;
                            }

                            collided = true;

                            // dist is computed only for the Left preference; for other preferences
                            // it stays 0, so this branch always runs.
                            if ((wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left && !outOfBounds && isClosest)
                                || dist <= currentDist)
                            {
                                currentDist = dist;
                                isClosest = false;
                            }
                        }
                    }
                    foundPosition = !collided && !outOfBounds;
                }

                if (foundPosition)
                {
                    // For a preference other than Left, closestXPos stays -1, so every found
                    // direction takes this branch.
                    if (closestXPos == -1 || currentDist < closestXPos)
                    {
                        if (wpfWindowElement.Element.PreferredLocation == PreferredLocation.Left)
                        {
                            closestXPos = currentDist;
                        }
                        xPos = currentXPos;
                        yPos = currentYPos;

                        // A zero distance is the only path that returns true.
                        if (closestXPos == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            // A spot was found without the zero-distance exit; xPos and yPos already hold it.
            if (foundPosition)
            {
                return false;
            }

            // Can't be found here, so we try again recursively
            if (otherWindowElements.Count == 0)
            {
                // No other windows to worry about
                return false;
            }

            // The window's own entry is removed so it is never used as a start point for itself.
            otherWindowElements.Remove(wpfWindowElement);
            for (int i = 0; i < otherWindowElements.Count; i++)
            {
                WpfWindowScreenElement windowElement = otherWindowElements[i];
                bool foundPos;
                int newX, newY;
                // Each retry starts at another managed window's current position and shares this
                // same list, so removals made deeper in the recursion affect this loop too.
                bool found = FindElementAvailablePosition(wpfWindowElement, otherWindowElements,
                    windowElement.X, windowElement.Y, screenElements, out foundPos, out newX, out newY,
                    recursiveCount + 1);
                // A search that placed the window without an exact fit returns false, so its
                // foundPos is read too.
                if (!found && !foundPos)
                {
                    // A start point that leads nowhere is dropped, and i = -1 restarts the scan
                    // from index 0 over the shorter list.
                    otherWindowElements.Remove(windowElement);
                    i = -1;
                    continue;
                }

                // The first retry that finds a spot wins, and its position is passed up to the
                // caller.
                if (foundPos)
                {
                    xPos = newX;
                    yPos = newY;
                    foundPosition = true;
                    return false;
                }
            }

            foundPosition = false;
            return false;
        }

		#endregion FUNCTION METHODS

		#region THREAD METHODS

		/// <summary>
		/// Worker loop that runs until the managed list is empty. Each pass sleeps a second, runs
		/// queued list changes, builds the obstacle list, and repositions every AutoMove window.
		/// Any exception in a pass is logged and the loop goes on, so a single failure does not
		/// stop the worker.
		/// </summary>
		private static void UpdateDomElementPositionsThread()
		{
			while (wpfScreenElements.Count > 0)
			{
				Thread.Sleep(1000);
				
				try
				{
					if (threadTaskActions.Count > 0)
					{
						lock (threadTaskActions)
						{
							foreach (Action threadTaskAction in threadTaskActions)
							{
								// Actions run on this thread while the queue lock is held, so add
								// and delete calls made meanwhile on other threads wait until they
								// finish.
								threadTaskAction();
							}

							threadTaskActions.Clear();
						}
					}

					lock (LockObject)
					{
						// Get dom elements again on new thread
						bool aborted;
						// The aborted flag is not read here; a partial element list is still used
						// as obstacles for this pass.
						List<IScreenElement> domElements =
							new List<IScreenElement>(GetRequestedUiaScreenElements(out aborted));

						// Managed windows are obstacles for each other, subject to the Priority
						// skip in the search.
						domElements.AddRange(wpfScreenElements);

						// Reloads window rectangles just in case
						foreach (HwndScreenElement hwndScreenElement in hwndScreenElements)
						{
							// Static windows are re-read every pass, since their rectangle is only
							// read here and not in their constructor.
							hwndScreenElement.NativeReloadRect();
							// Add static elements to the dom element list because the other windows shouldn't move over this
							domElements.Add(hwndScreenElement);
						}

						// Cloning wpfElements list so we can modify it without affecting loop
						List<WpfWindowScreenElement> cachedWpfElementsList =
							new List<WpfWindowScreenElement>(wpfScreenElements);
						// cachedWpfElementsList is a snapshot of the managed windows as they were
						// at the start of this pass.
						foreach (WpfWindowScreenElement wpfWindowElement in wpfScreenElements)
						{
							if (wpfWindowElement.AutoMove)
							{
								// Try to find a position for the elements
								int newX;
								int newY;
								bool foundPosition;
								// A copy for each window is passed because the search removes
								// entries from the list it receives.
								FindElementAvailablePosition(wpfWindowElement,
									new List<WpfWindowScreenElement>(cachedWpfElementsList),
									wpfWindowElement.StartX, wpfWindowElement.StartY, domElements, out foundPosition,
									out newX, out newY, 0);
								// When no spot is found the window stays where it is until the
								// next pass.
								if (!foundPosition)
								{
									continue;
								}

								// Clip to target monitor work rect
								// Window would strangely go horizontally out of bounds of the monitor with PreferredLocation.Left, from -7px to +7px
								if (newX < wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Left)
								{
									// For example, with a work area right edge of 1920 and an
									// XSize of 300, a newX of 1700 becomes 1620, one window width
									// in from the edge.
									newX = wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Left;
								}
								else if (newX + wpfWindowElement.XSize > wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Right)
								{
									newX = wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Right - wpfWindowElement.XSize;
								}
								
								if (newY < wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Top)
								{
									newY = wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Top;
								}
								else if (newY + wpfWindowElement.YSize > wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Bottom)
								{
									newY = wpfWindowElement.Element.TargetMonitorInfoEx.rcWork.Bottom - wpfWindowElement.YSize;
								}
								
								wpfWindowElement.X = newX;
								wpfWindowElement.Y = newY;

								// With KeepStartXY true, each pass searches again from the
								// original start point, so the window can return there once it is
								// free. With false, the spot just found becomes the next start
								// point.
								if (!wpfWindowElement.KeepStartXY)
								{
									wpfWindowElement.StartX = newX;
									wpfWindowElement.StartY = newY;
								}

								wpfWindowElement.NativeMoveToDefinedPosition();
								// Reading the rectangle after the move makes X, Y and the size
								// match the window's real placement for the next pass.
								wpfWindowElement.NativeReloadRect();
							}
						}
					}
				}
				catch (Exception e)
				{
					log.Warn("Exception occurred in UpdateDomElementPositionsThread. Exception message: " 
						+ e.Message);
				}
			}
		}

		#endregion THREAD METHODS

		#region WPF WINDOW BEHAVIOR

		/// <summary>
		/// Removal is queued and applies on the next pass; an unregistered window is ignored.
		/// Removing the last managed window ends the worker loop after that pass.
		/// </summary>
		public static void DeleteWindowElement(IAutoMoveableWindow windowElement)
		{
			WpfWindowScreenElement foundedElement = FindWindowScreenElement(windowElement);
			if (foundedElement == null)
			{
				return;
			}
			
			lock (threadTaskActions)
			{
				threadTaskActions.Add(() => wpfScreenElements.Remove(foundedElement));
			}
		}

		#endregion WPF WINDOW BEHAVIOR

		#region Native Windows (for static windows)

		// Duplicate code with WpfWindowScreenElement, but not all WPF windows are IAutoMoveableWindow
		private static readonly List<HwndScreenElement> hwndScreenElements = new List<HwndScreenElement>();

		/// <summary>
		/// A window that acts as a fixed obstacle and is never moved. Its rectangle stays at zero
		/// until the worker first calls NativeReloadRect.
		/// </summary>
		private class HwndScreenElement : IScreenElement
		{
			public int X { get; set; }

			public int Y { get; set; }

			public int XSize { get; set; }

			public int YSize { get; set; }

			public IntPtr Hwnd { get; private set; }

			public HwndScreenElement(IntPtr hwnd)
			{
				Hwnd = hwnd;
			}

			public void NativeReloadRect()
			{
				Win32Native.RECT rect = new Win32Native.RECT();
				Win32Native.GetWindowRect(Hwnd, ref rect);
				X = rect.Left;
				Y = rect.Top;
				XSize = rect.Right - rect.Left;
				YSize = rect.Bottom - rect.Top;
			}
		}

		/// <summary>
		/// A managed window, with StartX and StartY as the origin of each search. With AutoMove
		/// false it still blocks other windows but is never moved itself.
		/// </summary>
		public class WpfWindowScreenElement : IScreenElement
		{
			public int StartX { get; set; }

			public int StartY { get; set; }

			public bool KeepStartXY { get; set; } = true;

			public int X { get; set; }

			public int Y { get; set; }

			public int XSize { get; set; }

			public int YSize { get; set; }

			public bool AutoMove { get; set; } = true;

			public IntPtr Hwnd { get; private set; }

			public IAutoMoveableWindow Element { get; private set; }

			/// <summary>
			/// Cleared by NativeHide, so positioning passes do not move a hidden window until
			/// NativeShow sets it again.
			/// </summary>
			private bool IsVisible { get; set; } = true;

			public WpfWindowScreenElement(IAutoMoveableWindow element, IntPtr hwnd, int xStart, int yStart,
				bool keepStartXY)
			{
				Element = element;
				StartX = xStart;
				StartY = yStart;
				KeepStartXY = keepStartXY;
				Hwnd = hwnd;
				NativeReloadRect();
			}

			public void NativeReloadRect()
			{
				Win32Native.RECT rect = new Win32Native.RECT();
				Win32Native.GetWindowRect(Hwnd, ref rect);
				X = rect.Left;
				Y = rect.Top;
				XSize = rect.Right - rect.Left;
				YSize = rect.Bottom - rect.Top;
			}

			/// <summary>
			/// Moves the native window to the stored X and Y; it does nothing while the window is
			/// hidden.
			/// </summary>
			public void NativeMoveToDefinedPosition()
			{
				if (!IsVisible)
				{
					return;
				}

				Win32Wrapper.WinMove(Hwnd, X, Y);
			}

			public void NativeHide()
			{
				Win32Native.ShowWindow(Hwnd, Win32Native.SW_HIDE);
				IsVisible = false;
			}

			public void NativeShow()
			{
				Win32Native.ShowWindow(Hwnd, Win32Native.SW_SHOW);
				IsVisible = true;
			}
		}

		/// <summary>
		/// Common shape of every obstacle: a rectangle in screen coordinates and a way to refresh
		/// it from its native source.
		/// </summary>
		private interface IScreenElement
		{
			int X { get; set; }
			int Y { get; set; }
			int XSize { get; set; }
			int YSize { get; set; }

			void NativeReloadRect();
		}

		/// <summary>
		/// A handle that is already registered is ignored. The list is changed directly, not
		/// through the queue, and the worker reads it on each pass.
		/// </summary>
		public static void AddScreenStaticElementHwnd(IntPtr hwnd)
		{
			HwndScreenElement findExisting = FindNativeHwndScreenElement(hwnd);
			if (findExisting != null)
			{
				// Don't allow double insertion
				return;
			}

			HwndScreenElement newElement = new HwndScreenElement(hwnd);
			hwndScreenElements.Add(newElement);
		}

        /// <summary>
        /// Matches on the handle value; returns null when it is not registered.
        /// </summary>
        private static HwndScreenElement FindNativeHwndScreenElement(IntPtr hwnd)
        {
            return hwndScreenElements.FirstOrDefault(staticScreenElementsHwnd => hwnd == staticScreenElementsHwnd.Hwnd);
        }

        /// <summary>
        /// Removes the entry directly, not through the queue; an unknown handle is ignored.
        /// </summary>
        public static void DeleteStaticScreenElementHwnd(IntPtr hwnd)
		{
			HwndScreenElement foundedElement = FindNativeHwndScreenElement(hwnd);
			if (foundedElement == null)
			{
				return;
			}

			hwndScreenElements.Remove(foundedElement);
		}
		#endregion
	}
}
