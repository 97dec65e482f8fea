/*
 * Talking non-player characters and the player character. Each Talk either says a single line or
 * builds a Dialog from lines and answers and queues it with AddActivity. Where a talk has an
 * outcome, the Dialog's first callback writes it to shared game state such as quest status, rank,
 * level or bonus flags. The second callback calls InvokeDropMessages and says a closing line.
 * Daenur picks its dialogue from the cemetery and cave quest fields, so those fields set the order
 * of the story. Fess overrides the Map setter so that living skeletons move along with it between
 * maps.
 */
using fess.Graphics;
using fess.Maps;
using fess.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FuncWorks.XNA.XTiled;
using System;
using System.Collections.Generic;

namespace fess.RPG
{
	class Atlika : ActionCharacter, ITalkingCharacter
	{
		/// <summary>
		/// Alternate portraits, loaded in the constructor, that dialogue lines can show in place of
		/// FacePic.
		/// </summary>
		Texture2D disgusted, playful, pleased, scared, shy;
		public Atlika(FessGame game)
			: base(
			new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/atlika/walk"))),
			game.Content.Load<Texture2D>("chars/atlika/normal"),
			"Атлика", 1, 0, 5, 0.090, 13)
		{
			disgusted = game.Content.Load<Texture2D>("chars/atlika/disgusted");
			playful = game.Content.Load<Texture2D>("chars/atlika/playful");
			pleased = game.Content.Load<Texture2D>("chars/atlika/pleased");
			scared = game.Content.Load<Texture2D>("chars/atlika/scared");
			shy = game.Content.Load<Texture2D>("chars/atlika/shy");
		}

		#region ITalkingCharacter Members

		public void Talk()
		{
			Fess fess = Map.game.fess;
			// One of the three greetings is picked at random on each talk.
			string[] hellos = new string[] { "Привет!", "Привет, Атлика!", "Привет, Атлика, как дела?" };
			Map.game.AddActivity(new Dialog(
				this,
				delegate { },
				delegate { Map.InvokeDropMessages(); GirlSay("Уфф.", disgusted, 0); },
				new Dialog.Line(fess, hellos[Misc.Rand.Next(hellos.Length)]),
				new Dialog.Line(this, "Привет...", FacePic),
				new Dialog.Line(fess, "Можно к тебе присесть?"),
				new Dialog.Line(this, "Извини, я кое-кого жду.", disgusted),
				new Dialog.Line(fess, "Ладно...")));
		}

		#endregion
	}

	class Daenur : ActionCharacter, ITalkingCharacter
	{
		/// <summary>
		/// The second callback of the first quest dialogue sets this flag and the first callback
		/// clears it. While it is set, the next talk uses the shorter version of the briefing.
		/// </summary>
		bool talkInterrupted = false;

		public Daenur(FessGame game)
			: base(
			new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/daenur"))),
			game.Content.Load<Texture2D>("chars/daenur-face"),
			"Даэнур", 4, 5, 80, 0.090, 13)
		{
		}

		#region ITalkingCharacter Members

		public void Talk()
		{
			Fess fess = Map.game.fess;
			// Each cemetery quest status gets its own response. Within this method the status only
			// moves from Unknown to Began and from Done to Reported.
			switch (Map.game.CemeteryQuest)
			{
				case FessGame.CemeteryQuestStatus.Unknown:
					if (!talkInterrupted)
						Map.game.AddActivity(new Dialog(
							this,
							delegate { Map.game.CemeteryQuest = FessGame.CemeteryQuestStatus.Began; talkInterrupted = false; },
							delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); talkInterrupted = true; },
							new Dialog.Line(this, "Здравствуй, Неясыть.\nГотов к своей первой самостоятельной работе?"),
							new Dialog.Line(fess, "Да, учитель. Я выполню эти задания,\nесли уж это так необходимо."),
							new Dialog.Line(this, "Ты сомневаешься в моём методе обучения?"),
							new Dialog.Line(fess, "Нет, но...\nВы сами говорили, что у нас мало времени.\nНе принесёт ли чтение книг больше пользы?"),
							new Dialog.Line(this, "Теоретические знания - мёртвый груз без опыта\nприменения. Какой ты Некромант, если ни разу\nне встречался с Нежитью?"),
							new Dialog.Line(fess, "Ладно, ладно... Я готов."),
							new Dialog.Line(this, "Мне пришла жалоба на неупокоенных от\nсмотрителя кладбища за городом. Пойди туда и\nобеспечь упокоение Нежити.")));
					else
						Map.game.AddActivity(new Dialog(
							this,
							delegate { Map.game.CemeteryQuest = FessGame.CemeteryQuestStatus.Began; talkInterrupted = false; },
							delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); talkInterrupted = true; },
							new Dialog.Line(this, "Так ты готов к первому заданию?"),
							new Dialog.Line(fess, "Да, наставник."),
							new Dialog.Line(this, "Мне пришла жалоба на неупокоенных от\nсмотрителя кладбища за городом. Пойди туда и\nобеспечь упокоение Нежити.")));
					break;
				case FessGame.CemeteryQuestStatus.Began:
					fess.Say("Не стоит зря беспокоить Даэнура.\nВернусь, когда закончу работу.");
					break;
				case FessGame.CemeteryQuestStatus.Undeads:
					// The hint dialogue sets turnUndead, so the hint is given once and later talks
					// get the same brush-off line as Began.
					if (Map.game.turnUndead)
					{
						fess.Say("Не стоит зря беспокоить Даэнура.\nВернусь, когда закончу работу.");
						break;
					}
					Map.game.AddActivity(new Dialog(
						this,
						delegate { Map.game.turnUndead = true; },
						delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
						new Dialog.Line(this, "Как продвигается задание, Неясыть?"),
						new Dialog.Line(fess, "Неважно... От моих попыток упокоить Нежить\nнарушается упокоенность других."),
						new Dialog.Line(this, "Это потому, что ты пытаешься их уничтожить,\nа не упокоить. Используй силу Тьмы,\nчтобы подчинить себе Нежить."),
						new Dialog.Line(fess, "Хорошо, я попробую. Нервы сдали, когда\nувидел этих скелетов впервые, вот\nвсё Учение и вылетело из головы.")));
					break;
				case FessGame.CemeteryQuestStatus.Done:
					// Fewer destroyed undead earn more rank: above 5 gives +1, 2 to 5 gives +2,
					// and 1 or fewer gives +3. For example, 3 destroyed adds 2. Every branch sets
					// the status to Reported.
					if (Map.game.cemetery.DestroyedUndeads > 5)
						Map.game.AddActivity(new Dialog(
							this,
							delegate { Map.game.CemeteryQuest = FessGame.CemeteryQuestStatus.Reported; Map.game.rank++; },
							delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
							new Dialog.Line(this, "Я видел всё, что произошло.\nДля первого раза..."),
							new Dialog.Line(this, "УЖАСНО!"),
							new Dialog.Line(fess, "Но что я мог поделать? Из-за моей волшбы\nнеупокоенность только усиливается!"),
							new Dialog.Line(this, "Ты должен был воспользоваться своей\nвластью над Нежитью. Не уничтожать Тьму,\nа подчинить и использовать её."),
							new Dialog.Line(this, "Придётся повторить кое-что из пройденного\nматериала. Потом поможешь смотрителю\nпривести кладбище в порядок."),
							new Dialog.Line(this, "Возвращайся, когда будешь готов продолжать\nпрактику.")));
					else
						if (Map.game.cemetery.DestroyedUndeads > 1)
							Map.game.AddActivity(new Dialog(
								this,
								delegate { Map.game.CemeteryQuest = FessGame.CemeteryQuestStatus.Reported; Map.game.rank+=2; },
								delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
								new Dialog.Line(this, "Я видел всё, что произошло.\nДля первого раза..."),
								new Dialog.Line(this, "Не так уж и плохо. Хотя ты мог бы и более\nграмотно использовать учение Тьмы."),
								new Dialog.Line(fess, "Да, тут необходима тренировка."),
								new Dialog.Line(this, "Я выдам тебе следующее задание, когда ты\nбудешь готов.")));
						else
							Map.game.AddActivity(new Dialog(
								this,
								delegate { Map.game.CemeteryQuest = FessGame.CemeteryQuestStatus.Reported; Map.game.rank+=3; },
								delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
								new Dialog.Line(this, "Я видел всё, что произошло.\nДля первого раза..."),
								new Dialog.Line(this, "Хорошо. Ты эффективно использовал учение\nТьмы."),
								new Dialog.Line(fess, "Спасибо, учитель."),
								new Dialog.Line(this, "Я выдам тебе следующее задание, когда ты\nбудешь готов.")));
					break;
				case FessGame.CemeteryQuestStatus.Reported:
					// Level 1 gates a single lesson. Either answer raises Level by one inside the
					// Fade callback, so after that this branch is skipped and the cave quest takes
					// over.
					if (fess.Level == 1)
						Map.game.AddActivity(new Dialog(
							this,
							delegate { },
							delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
							new Dialog.Line(fess, "Даэнур, на последнем задании я получил\nмного опыта, и я хочу кое-что обсудить."),
							new Dialog.Line(this, "Хорошо. Выбери тему занятия.",
								new Answer("Огонь", delegate
								{
									Map.game.AddActivity(new Dialog(
										this,
										delegate
										{
											// Level and the chosen bonus flag change only when the
											// Fade callback runs, not when the answer is picked.
											Map.Fade(() =>
											{
												fess.Say("Значит, если заставить огненных духов покинуть\nсвои обиталища, то я смогу контролировать\nомертвлённый объём, подобно Нежити.");
												fess.Level += 1;
												Map.game.fireBonus = true;
											});
										},
										delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
										new Dialog.Line(this, "Точка зрения, что магия Стихии и магия Тьмы\nнесовместимы - ошибочна. Используя Тьму,\nты можешь контролировать Стихию.")));
								}),
								new Answer("Смерть", delegate
								{
									Map.game.AddActivity(new Dialog(
										this,
										delegate
										{
											Map.Fade(() =>
											{
												fess.Say("Понимаю. Теперь я смогу лучше повелевать\nНежитью.");
												fess.Level += 1;
												Map.game.undeadBonus = true;
											});
										},
										delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
										new Dialog.Line(this, "Некромантия есть умение обращать свою силу\nна связь с отзвуками, сиречь с тенями усопших.")));
								})
						)));
					else
						switch (Map.game.CaveQuest)
						{
							// For the cave quest, Unknown starts it, Began gets a refusal, and
							// Done fades to the Victory screen. Any other status produces no
							// response.
							case FessGame.CaveQuestStatus.Unknown:
								Map.game.AddActivity(new Dialog(
									this,
									delegate { Map.game.CaveQuest = FessGame.CaveQuestStatus.Began; },
									delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
									new Dialog.Line(this, "Ты готов выполнить следующее задание?"),
									new Dialog.Line(fess, "Да, Тёмный. Уверен, что в этот раз\nя справлюсь лучше."),
									new Dialog.Line(this, "Недавно я почувствовал активность Тьмы\nв пещере неподалёку от города. Возможно,\nтам применялись ритуальные пытки."),
									new Dialog.Line(this, "Это противозаконно и может плохо\nсказаться на нас, если Светлые это обнаружат.\nВыясни обстановку и возвращайся."),
									new Dialog.Line(this, "Потом мы вместе решим, как поступить.")));
								break;
							case FessGame.CaveQuestStatus.Began:
								fess.Say("Не стоит зря беспокоить Даэнура.\nВернусь, когда закончу работу.");
								break;
							case FessGame.CaveQuestStatus.Done:
								Map.game.AddActivity(new Dialog(
									this,
									delegate { Map.Fade(() => Map.game.SwitchScreen(new Victory(Map.game))); },
									delegate { Map.InvokeDropMessages(); Say("Неясыть, ты куда? Мы не закончили!"); },
									new Dialog.Line(this, "Что ты обнаружил, Неясыть?"),
									new Dialog.Line(fess, "Группа магов напала на меня до того,\nкак я смог проникнуть в пещеру. Из самой\nпещеры исходит сильнейшая магическая аура."),
									new Dialog.Line(fess, "Я решил внутри не ходить - там,\nвероятно, смертельно опасно. Думаю, Вы\nправы - это подпольные Тёмные."),
									new Dialog.Line(this, "Этого я и боялся. Завтра мы отправимся\nтуда вместе и попробуем с ними договориться."),
									new Dialog.Line(this, "Возможно, придётся от них избавиться."),
									new Dialog.Line(this, "Свою практику считай пройденной.\nТы отлично справился в трудных\nобстоятельствах.")));
								break;
						}
					break;
			}
		}

		#endregion
	}

	class TavernGuy : ActionCharacter, ITalkingCharacter
	{
		/// <summary>
		/// The third stat argument differs per instance: Next(10) yields 0 to 9, so the value
		/// ranges from 15 to 24.
		/// </summary>
		public TavernGuy(WalkingCharacter character, Texture2D facePic, string name)
			: base(character, facePic, name, 2, 4, 15+Misc.Rand.Next(10), 0.090, 13)
		{
		}

		#region ITalkingCharacter Members

		public virtual void Talk()
		{
			string[] lines = new string[] {
			    "Отвали, Неясыть, не до тебя.",
				"Я занят.",
				"Чего уставился, тёмный?"
			};
			// Ordinary patrons answer with a random line and never open a dialogue.
			Say(lines[Misc.Rand.Next(lines.Length)]);
		}

		#endregion
	}

	class TavernOwner : TavernGuy
	{
		/// <summary>
		/// Starting one hour before zero lets the first offer pass the three-minute check, as long
		/// as game time is not negative.
		/// </summary>
		TimeSpan drank = -TimeSpan.FromHours(1);
		public TavernOwner(WalkingCharacter character, Texture2D facePic, string name)
			: base(character, facePic, name)
		{
		}

		public override void Talk()
		{
			Fess fess = Map.game.fess;
			string[] bye = new string[] { "Пока!", "Заходи ещё.", "Удачного дня." };

			// A drink blocks another offer for three minutes of game time. A drink at minute 10
			// blocks offers until minute 13.
			if(Map.game.time-drank < TimeSpan.FromMinutes(3))
			{
				Say("Тебе уже хватит, Неясыть.");
				return;
			}
			// Drinking records the game time and adds 30% of MaxMana, e.g. 30 when MaxMana is 100.
			Map.game.AddActivity(new Dialog(
				this,
				delegate { },
				delegate { Map.InvokeDropMessages(); Say(bye[Misc.Rand.Next(bye.Length)]); },
				new Dialog.Line(this, "Чего-нибудь выпить?",
				    new Answer("Выпить", delegate { fess.Say("Почему бы и нет? Накачу кружечку."); drank=Map.game.time; fess.Mana += fess.MaxMana*0.3; }),
				    new Answer("Отказаться", delegate { fess.Say("Не сейчас."); })
				)));
		}
	}

	class Fess : ActionCharacter
	{
		/// <summary>
		/// Holds the last non-null map. Setting Map to null leaves it unchanged, so the next real
		/// map still takes skeletons from it.
		/// </summary>
		GenericMap lastMap;

		public Fess(FessGame game)
			: base(
			new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/fess-chibi"))),
			game.Content.Load<Texture2D>("chars/fess-face"),
			"Фесс", 2, 5, 1, 0.100, 13)
		{
		}

		internal override GenericMap Map
		{
			get
			{
				return base.Map;
			}
			set
			{
				// Skeletons are moved only when going from one map to another. This runs before
				// base.Map changes.
				if (value != null && lastMap != null)
				{
					List<ActionCharacter> characters = lastMap.GetFaction(false);
					foreach (var c in characters)
					{
						// Dead characters are skipped, so only living skeletons from lastMap's
						// GetFaction(false) list are added to the new map.
						if (c.Dead) continue;
						if (c is Skeleton)
						{
							var skele = (Skeleton)c;
							// A skeleton stays behind on a Cemetery whose obelisk is active unless
							// it is bloody. From any other map, every living skeleton follows and
							// is placed at a random offset from the character's position.
							if (!(lastMap is Cemetery) || !((Cemetery)lastMap).obeliskActive
                                || skele.bloody)
							    value.AddCharacter(c, Character.Position + Misc.RandVector(60,30), false, true);
						}
					}
				}
				if (value != null)
					lastMap = value;
				base.Map = value;
			}
		}
	}
}
