        * = $1000
start   bra next        ; 80 00
next    phx             ; da
        phy             ; 5a
        plx             ; fa
        ply             ; 7a
        stz $10         ; 64 10
        stz $1234,x     ; 9e 34 12
        trb $20         ; 14 20
        tsb $2000       ; 0c 00 20
        lda ($30)       ; b2 30
        inc a           ; 1a
        dec a           ; 3a
        jmp ($1234,x)   ; 7c 34 12
