/*
 * Main play screen. It holds the camera rectangle and panels for party portraits, enemy portraits
 * and messages, and wires them to the map set by SwitchMap, which must run before Update or Draw.
 * Each Update runs the map with the current camera and moves its messages to the panel. It then
 * sends mouse clicks in world coordinates and scrolls the camera by arrow keys or by an
 * auto-scroll that follows the player, always through MoveCameraConstrained.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Ruminate.GUI.Content;
using Ruminate.GUI.Framework;

using fess.Maps;

namespace fess.Screens {
  class Adventure : IScreen {

    /// <summary>
    /// Manual scroll speed is in pixels per millisecond, so 16 ms moves 8 px.
    /// </summary>
    const double ScrollSpeed = 0.5;
    /// <summary>
    /// Auto-scroll starts when the player is within 10% of a view edge and stops once the player is
    /// beyond this fraction.
    /// </summary>
    const double ScrollEndPercent = 0.3;
    /// <summary>
    /// This speed is in pixels per millisecond; with the int cast, 16 ms moves 4 px.
    /// </summary>
    const float AutoScrollSpeed = 0.3f;

    private GenericMap map;

    Rectangle mapView;

    Vector2 mapViewSpeed = Vector2.Zero;

    StackPanel charPics, enemyPics, messages;

    Panel interaction;
    Label interactionText;

    private FessGame game;

    /// <summary>
    /// These panels are updated each frame, and any panel whose Update returns false is removed.
    /// </summary>
    List<IActive> uiActivities = new List<IActive>();

    public Adventure(FessGame game) {
      this.game = game;
      
      this.mapView = game.GraphicsDevice.Viewport.Bounds;

      // In this fixed layout the right-hand panels end at x 800 and the interaction bar ends at y
      // 480.
      charPics = new StackPanel(new Rectangle(600, 0, 200, 140), game.gui, false);
      uiActivities.Add(charPics);
      enemyPics = new StackPanel(new Rectangle(600, 160, 200, 320), game.gui, true);
      uiActivities.Add(enemyPics);
      messages = new StackPanel(new Rectangle(200, 0, 400, 100), game.gui, false);
      uiActivities.Add(messages);

      interaction = new Panel(0, 452, 250, 28);
      interactionText = new Label(0, 0, "");
      interaction.AddWidget(interactionText);
      game.gui.AddWidget(interaction);
      interaction.Visible = false;
      
    }

    private void DropAllMessages() {
      messages.DropAll();
    }

    private void CharAdded(RPG.ActionCharacter character, bool enemy) {
      var panel = (enemy ? enemyPics : charPics);
      // A character that already has a portrait is skipped, so repeated add events and the refill
      // in SwitchMap don't duplicate it.
      if (panel.children.Any(p => ((CharPic)p).Character == character)) return;
      panel.Add(new CharPic(character), character == game.fess);
    }

    private void CharRemoved(RPG.ActionCharacter character, bool enemy) {
      var panel = (enemy? enemyPics : charPics);
      for (var i = 0; i < panel.children.Count; i++) {
        if (((CharPic)panel.children[i]).Character == character) {
          panel.RemoveAt(i);
          return;
        }
      }
    }

    public void SwitchMap(GenericMap newMap) {
      // Detaching from the old map stops its events reaching the panels, and the portraits are
      // cleared before refilling from the new map.
      if (map!=null) {
        map.DropMessages -= DropAllMessages;
        map.charAdded -= CharAdded;
        map.charRemoved -= CharRemoved;
        enemyPics.DropAll();
        charPics.DropAll();
      }
      map = newMap;
      // This centers the view on the player. Example: an 800x480 view with the player at (96, 288)
      // gives (-304, 48), then (0, 48); only the lower bound is clamped.
      mapView.Location = (game.fess.Character.Position-(mapView.Center.ToVector2()-mapView.Location.ToVector2())).ToPoint();
      mapView.X = Math.Max(0, mapView.X);
      mapView.Y = Math.Max(0, mapView.Y);

      map.DropMessages += DropAllMessages;
      map.charAdded += CharAdded;
      map.charRemoved += CharRemoved;
      foreach (var chara in map.toShow) {
        CharAdded(chara, false);
      }
      foreach (var chara in map.enemiesToShow) {
        CharAdded(chara, true);
      }
      
    }

    /// <summary>
    /// X and Y are tried separately, so the camera can still slide on one axis when the other is
    /// blocked. A step is kept only if the view still holds the character rectangle and either fits
    /// in the map or, when the current view already sticks out, has no negative coordinate.
    /// </summary>
    void MoveCameraConstrained(Point newPos, Rectangle charRect) {
      var onMap = map.Bounds.Contains(mapView);
      var result = mapView;
      result.X = newPos.X; 
      if (!(onMap || result.X<0 || result.Y<0) || map.Bounds.Contains(result))
        if (result.Contains(charRect)) mapView = result;
      result = mapView;
      result.Y = newPos.Y;
      if (!(onMap || result.X < 0 || result.Y < 0) || map.Bounds.Contains(result))
        if (result.Contains(charRect)) mapView = result;
    }

    public bool Update(GameTime gameTime) {
      map.mapView = mapView;
      // A false from the map ends this update and is passed on.
      if (!map.Update(gameTime)) return false;
      foreach (var message in map.messages) {
        messages.Add(message);
      }
      interaction.Visible = true;
      // The map's interaction hint takes priority over the dialog skip hint.
      if (map.interaction!=null) {
        ShowInteraction("[E]: "+map.interaction);
      } else if (game.IsInDialog) {
        ShowInteraction("[Space]: Пропустить");
      } else
        interaction.Visible = false;
      // Space skips dialog lines, so it only dismisses messages outside a dialog.
      if (!game.IsInDialog) {
        if (messages.Count > 0 && Misc.IsKeyJustPressed(Keys.Space)) messages.Pop();
      }
      map.messages.Clear();
      if (Misc.IsKeyJustPressed(Keys.Escape)) {
        game.Exit();
        return false;
      }

      var mouseState = Mouse.GetState();
      var worldPoint = new Vector2(mouseState.X+mapView.X, mouseState.Y+mapView.Y);

      // Buttons are polled, so holding one sends a click every frame, and both buttons can fire in
      // the same frame.
      if (!game.gui.HasMouse && !game.fess.Dead) {
        if (mouseState.RightButton==ButtonState.Pressed) {
          map.Clicked(worldPoint, false);
        }
        if (mouseState.LeftButton==ButtonState.Pressed) {
          map.Clicked(worldPoint, true);
        }
      }

      var kbState = Keyboard.GetState();

      var oldCamera = mapView.Location;
      var newCamera = oldCamera;
      var rate = gameTime.ElapsedGameTime.TotalMilliseconds*ScrollSpeed;
      if (kbState.IsKeyDown(Keys.Down)) newCamera.Y += (int)rate;
      if (kbState.IsKeyDown(Keys.Up)) newCamera.Y -= (int)rate;
      if (kbState.IsKeyDown(Keys.Right)) newCamera.X += (int)rate;
      if (kbState.IsKeyDown(Keys.Left)) newCamera.X -= (int)rate;

      // Manual scrolling cancels any auto-scroll.
      if (newCamera!=mapView.Location) {
        mapViewSpeed = Vector2.Zero;
        MoveCameraConstrained(newCamera, map.CharRect);
      }

      // Auto-scroll is checked only after the player moved or while it is already scrolling.
      // Example: with an 800 px wide view, it starts within 80 px of the left edge and stops
      // beyond 240 px.
      if (map.justMoved || mapViewSpeed.X!=0 || mapViewSpeed.Y!=0) {
        //if the character is bloody close the frame start scrolling outside
        if (game.fess.Character.Position.X - mapView.Left < mapView.Width * 0.1) {
          mapViewSpeed.X = -AutoScrollSpeed;
        } else if (mapViewSpeed.X < 0 && (game.fess.Character.Position.X - mapView.Left) > mapView.Width * ScrollEndPercent) {
          mapViewSpeed.X = 0;
        }
        // The right edge is measured 200 px in, the width of the portrait panels at x 600.
        var toStop = mapView.Right-200-game.fess.Character.Position.X;
        if (toStop < mapView.Width * 0.1) {
          mapViewSpeed.X = AutoScrollSpeed;
        } else if (mapViewSpeed.X > 0 && toStop > mapView.Width * ScrollEndPercent) {
          mapViewSpeed.X = 0;
        }

        if (game.fess.Character.Position.Y - mapView.Top-80 < mapView.Height * 0.1) {
          mapViewSpeed.Y = -AutoScrollSpeed;
        } else if (mapViewSpeed.Y < 0 && (game.fess.Character.Position.Y - mapView.Top-80) > mapView.Height * ScrollEndPercent) {
          mapViewSpeed.Y = 0;
        }
        toStop = mapView.Bottom - game.fess.Character.Position.Y;
        if (toStop < mapView.Height * 0.1) {
          mapViewSpeed.Y = AutoScrollSpeed;
        } else if (mapViewSpeed.Y > 0 && toStop > mapView.Height * ScrollEndPercent) {
          mapViewSpeed.Y = 0;
        }
      }

      newCamera = mapView.Location;
      newCamera.X += (int)(gameTime.ElapsedGameTime.TotalMilliseconds * mapViewSpeed.X);
      newCamera.Y += (int)(gameTime.ElapsedGameTime.TotalMilliseconds * mapViewSpeed.Y);
      
      MoveCameraConstrained(newCamera, map.CharRect);

      // Decrementing i after a removal keeps the next panel from being skipped.
      for (var i = 0; i < uiActivities.Count; i++) {
        if (!uiActivities[i].Update(game.time)) {
          uiActivities.RemoveAt(i);
          i--;
        }
      }
 
      game.gui.Update();

      return true;
     }


    private void ShowInteraction(string message) {
        interactionText.Value = message;
        interactionText.Layout();
        var interArea = interaction.Area;
        // Layout runs first so the label's width is known, and the box then fits it plus 8 px;
        // Area and AbsoluteArea both get the new size.
        interArea.Width = interactionText.Area.Width + 8;
        interaction.Area = interArea;
        interaction.AbsoluteArea = interArea;
    }

    public void Draw(GameTime gameTime) {
      // The camera is handed to the map again so drawing uses the current view.
      map.mapView = mapView;
      map.Draw();


      game.gui.Draw();
    }
  }
}
