// Stands in for the game's own server, which can't be had: answers every request of src/Server.cs
// on 127.0.0.1 from in-memory state and a seed data file. Usage: GameServer [port=5050] [seed.json].
//
// Every request carries auth_token (GET: query, POST: form); PUT and DELETE come as POST + _method.
// Errors answer {"errors": "text"} with a 4xx status. U is a player:
//   {id, uid, name, provider, color, mark, level, reading, writing, listening, following,
//    games_won, games_lost, classrooms: [{name, classroom}]}, Me = U + {email, credit, powerups,
//    status ("active"|"pending"), academy, classroom, teacher}.
// POST users {name, email, password}                   -> {auth_token, user: Me}
// POST users/sign_in {email, password} | {access_token} -> {auth_token, user: Me} (email: e-mail or name)
// POST users/facebook {access_token}                    -> {user: Me}
// POST users/password {email}                           -> {message}
// PUT  profile {name, color, mark, level}               -> {user: Me}
// GET  championships       -> [{id, name, remaining_time, promotions: [{description, prize, bannerURL,
//                             webURL}]}, {won, lost, tied} (once, when the last one ended)]
// GET  academic_challenges -> [{id, name, academy, classroom, teacher, remaining_time}]
// GET  tournaments         -> [{id, status ("active"|"inactive"|"finished"), tournament_owner,
//                             movements_count, pokeable, has_messages, last_challenges: [{winner_id}],
//                             owner: U + won_games, joined: U + won_games}]
// GET  users/search?name=X | ?id=N, GET users/best (closest level, not yet challenged) -> [U]
// GET  friends?include_me=0|1, GET classmates           -> [U]
// POST friends {friend_id}, DELETE friends/N            -> U
// GET  messages?user_id=N  -> [{id, sender_id, receiver_id, body, created_at: yyyy-MM-ddTHH:mm:ss.fffZ}]
// POST messages {user_id, body}                         -> that message
// GET  level_test_questions -> [{id, level (0-2), media_type, title, question, tip, options (right first)}]
// GET  ranking?type=users|friends|classmates|classroom&period=weekly|monthly
//                          -> [{position, id, name, color, mark, score}]
// GET  trophies            -> [{name, description, is_checked}]
// GET  shop/inventory      -> {coins, powerups}
// GET  shop/coins, shop/premium -> {location, list: [{prep_id, coins, prizes, google_id, price, iap_id,
//                             iap_price}]} (premium also isEventEnabled, remainingDays)
// POST purchases {receipt, signature, product_id (google_id or iap_id)} -> {coins, powerups}
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5050;
			StandInServer server = new StandInServer(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json"));
			server.Start(port);
			Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
